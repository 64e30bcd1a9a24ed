/*
 * Builds and reads packets made of key-length-value items: a 16-bit key, then a 16-bit length,
 * then that many value bytes. All multi-byte numbers are in network byte order through
 * PacketBuffer. Outgoing items are written by the generateKLV overloads; each picks the encoding
 * for its key and throws for keys it does not accept. Container keys are written with a zero
 * length, and the offset of that length is returned so it can be patched later with SetWord.
 * Incoming buffers are checked by the validate methods, which walk the items and recurse into the
 * container keys named by containsSubKeys, and are then fed item by item to a caller's handler by
 * processRxMsg, which advances the cursor while validation and ContainsKey leave it where they
 * found it.
 */
using System;

namespace IxmeZo.NetConfig
{
	public class NetConfigPacket : PacketBuffer
	{
		/// <summary>
		/// Each member's value is the 16-bit key word on the wire; 0x08 and 0x27 through 0x2F have
		/// no member, and key words read from a buffer are cast to this type whether or not they
		/// match one.
		/// </summary>
		public enum eKey
		{
			DISCOVERY_REQ = 0x01,
			DISCOVERY_RSP = 0x02,
			CONFIG_REQ = 0x03,
			CONFIG_RSP = 0x04,
			DEV_MAC_ADDR = 0x05,
			HOP_COUNT = 0x06,
			DEV_CLASS_ID = 0x07,

            //0x08 reserved

            SW_APP_NAME = 0x09,
            SW_APP_VER = 0x0a,
            SW_APP_DATE = 0x0b,
            DEV_DESCRIPTION = 0x0c,
            SYS_DESCRIPTION = 0x0d,

			PRIMARY_NET = 0x0e,
			SECONDARY_NET = 0x0f,
			TERTIARY_NET = 0x10,

			DEV_NAME = 0x11,

            SUBSYS_INSTALLED = 0x12,
            SUBSYS_ONLINE = 0x13,
            SUBSYS_DISCOVERY_REQ = 0x14,
            SUBSYS_DISCOVERY_RSP = 0x15,

            STATUS_REQ = 0x16,
            STATUS_RSP = 0x17,

            SUBSYS_IDENTIFIER = 0x18,

            SWUPDATE_LOAD_REQ = 0x19,
            SWUPDATE_STATUS_REQ = 0x1a,
            SWUPDATE_STATUS_RSP = 0x1b,

            PART_NUMBER = 0x1c,
            SERIAL_NUMBER = 0x1d,
            HARDWARE_REVISION_NUMBER = 0x1e,
            SUBSYSTEM_CONFIG_REQ = 0x1f,
            SUBSYSTEM_CONFIG_RSP = 0x20,

            FILENAME = 0x21,
            PERCENT_COMPLETE = 0x22,
            REBOOT_WHEN_COMPLETE = 0x23,

			ASSET_TAG = 0x24,

            SWUPDATE_BYTECOUNT = 0x25,

            DEV_LOCATION = 0x26,

			DEVICE_IDENTIFY_REQ = 0x30,
			DURATION = 0x31,

            DEVICE_CAPABILITY_DATA = 0x32,

            NWIFX_DESCRIPTION = 0x33,
            NWIFX_ORDINAL = 0x34,
            NWIFX_TYPE = 0x35,
            NWIFX_DHCP = 0x36,
            NWIFX_NAME = 0x37,
            NWIFX_STATUS = 0x38,
            NWIFX_TCPPARAMS = 0x39,
            NWIFX_DNSINFO = 0x3a,
            NWIFX_INFO = 0x3b,
            NWIFX_INFOLIST_REQ = 0x3c,
            NWIFX_INFOLIST_RSP = 0x3d,

            BYE_RSP = 0x3e,

            SVR1_NWADDR_DATA = 0x3f,
			SVR2_NWADDR_DATA = 0x40,
		};

		/// <summary>
		/// processRxMsg calls this once per top-level item, passing the item's key, a copy of its
		/// raw value bytes (nested items stay unparsed inside them) and the caller's parseState
		/// unchanged; the packet returned by the last call becomes processRxMsg's result.
		/// </summary>
		public delegate NetConfigPacket NetConfigKLVProcessor(NetConfigPacket.eKey key, byte[] data,Object parseState);

		/// <summary>
		/// Transmit mode: a 1500-byte buffer that the generate methods fill from offset 0.
		/// </summary>
		public NetConfigPacket () : base(1500) 
		{
		}
		/// <summary>
		/// Receive mode: reads run over the given array itself from offset 0, and TotalLength is
		/// its full length.
		/// </summary>
		public NetConfigPacket (byte[] receivedData) : base(receivedData)
		{
		}

		/// <summary>
		/// Checks the bytes written so far, offsets 0 up to CurrentPosition; with nothing written
		/// it returns false, because a window shorter than one 4-byte header fails.
		/// </summary>
		public bool validateTransmitMessage()
		{
			return validateMessage(0, this.CurrentPosition);
		}
		/// <summary>
		/// Checks the whole array, so any trailing bytes after the last item must also form
		/// complete items or the check fails.
		/// </summary>
		public bool validateReceivedMessage()
		{
			return validateMessage(0, this.TotalLength);
		}

        /// <summary>
        /// Checks that the window of length bytes from startPosition splits exactly into items
        /// whose lengths fit inside it. Example: for bytes 00 02 00 05 00 06 00 01 07 and window
        /// (0, 9), the header gives key 2 and length 5, which fits the 5 bytes left. Key 2 is a
        /// container, so window (4, 5) is checked: it reads key 6 with length 1 and ends exactly at
        /// 9. The outer loop then skips the 5 value bytes, reaches 9 and returns true.
        /// </summary>
        private bool validateMessage(int startPosition, int length)
		{
			//This function assumes that the current position of the bits is
			//at the start of the message.  If ths function returns false, the
			//position will be restored to previous state.  If it returns true,
			//the position will be left at the end of the message.
			int startingBytePosition = m_currDataOffset;
			// The checks below read through the shared cursor, so it is moved to the window start;
			// each return path sets it back to its value on entry.
			m_currDataOffset = startPosition;

			int endPosition = startPosition + length;
			// Key word plus length word: 4 bytes.
			int headerSize = 2 * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.Int16));

			do
			{
				// Fails when the window runs past the array or fewer than 4 bytes remain for the
				// next header, which also rejects an empty window and 1 to 3 trailing bytes.
				if (endPosition > this.TotalLength || endPosition - this.CurrentPosition < headerSize)
				{
					m_currDataOffset = startingBytePosition;
					return false;
				}

				NetConfigPacket.eKey key = (NetConfigPacket.eKey)this.ReadWord();
				short klvLength = this.ReadWord();

				// The length is read as a signed 16-bit value, so length bytes 80 00 and above
				// come out negative and are rejected here, as are lengths that would run past the
				// window.
				if (klvLength < 0 || klvLength > endPosition - this.CurrentPosition)
				{
					m_currDataOffset = startingBytePosition;
					return false;
				}

				// Nested values are checked recursively on the same cursor; an empty one has nothing
				// to check. A successful recursive call puts the cursor back, so the skip loop below
				// still walks over the value.
				if (containsSubKeys(key) && klvLength > 0)
				{
					if (!validateMessage(this.CurrentPosition, klvLength))
					{
						m_currDataOffset = startingBytePosition;
						return false;
					}
				}

				// Moves the cursor over the value; since the length was checked against the
				// window, the cursor never passes endPosition.
				while (klvLength-- > 0)
				{
					this.ReadByte();
				}

			} while (this.CurrentPosition < startPosition + length);

			if (this.CurrentPosition == startPosition + length)
			{
				m_currDataOffset = startingBytePosition;
				return true;
			}
			else
			{
				m_currDataOffset = startingBytePosition;
				return false;
			}
		}

		/// <summary>
		/// Returns true only for keys whose value is itself a run of items, which validateMessage
		/// checks recursively. Keys not named in a case reach the default and are treated as flat
		/// values: SVR1_NWADDR_DATA, SVR2_NWADDR_DATA and numbers outside the enum.
		/// </summary>
		private bool containsSubKeys(NetConfigPacket.eKey key)
		{
			//try not to use the 'default' label in this switch statement.
			//That way, when we add new keys, we'll do a better job of thinking about what
			//the key data contains.
			switch (key)
			{
				case NetConfigPacket.eKey.DISCOVERY_REQ:
				case NetConfigPacket.eKey.DEV_MAC_ADDR:
				case NetConfigPacket.eKey.HOP_COUNT:
				case NetConfigPacket.eKey.DEV_CLASS_ID:
				case NetConfigPacket.eKey.SW_APP_NAME:
				case NetConfigPacket.eKey.SW_APP_VER:
				case NetConfigPacket.eKey.SW_APP_DATE:
				case NetConfigPacket.eKey.DEV_DESCRIPTION:
				case NetConfigPacket.eKey.SYS_DESCRIPTION:
				case NetConfigPacket.eKey.PRIMARY_NET:
				case NetConfigPacket.eKey.SECONDARY_NET:
				case NetConfigPacket.eKey.TERTIARY_NET:
				case NetConfigPacket.eKey.DEV_NAME:
				case NetConfigPacket.eKey.SUBSYS_INSTALLED:
				case NetConfigPacket.eKey.SUBSYS_ONLINE:
                case NetConfigPacket.eKey.SUBSYS_DISCOVERY_REQ:
				case NetConfigPacket.eKey.STATUS_REQ:
                case NetConfigPacket.eKey.SUBSYS_IDENTIFIER:
				case NetConfigPacket.eKey.SWUPDATE_STATUS_REQ:
                case NetConfigPacket.eKey.PART_NUMBER:
                case NetConfigPacket.eKey.SERIAL_NUMBER:
                case NetConfigPacket.eKey.HARDWARE_REVISION_NUMBER:
                case NetConfigPacket.eKey.FILENAME:
                case NetConfigPacket.eKey.PERCENT_COMPLETE:
                case NetConfigPacket.eKey.REBOOT_WHEN_COMPLETE:
				case NetConfigPacket.eKey.ASSET_TAG:
                case NetConfigPacket.eKey.SWUPDATE_BYTECOUNT:
                case NetConfigPacket.eKey.DEV_LOCATION:
				case NetConfigPacket.eKey.DURATION:
                case NetConfigPacket.eKey.DEVICE_CAPABILITY_DATA:
                case NetConfigPacket.eKey.NWIFX_DESCRIPTION:
                case NetConfigPacket.eKey.NWIFX_ORDINAL:
                case NetConfigPacket.eKey.NWIFX_TYPE:
                case NetConfigPacket.eKey.NWIFX_DHCP:
                case NetConfigPacket.eKey.NWIFX_NAME:
                case NetConfigPacket.eKey.NWIFX_STATUS:
                case NetConfigPacket.eKey.NWIFX_DNSINFO:
                case NetConfigPacket.eKey.NWIFX_INFOLIST_REQ:
                case NetConfigPacket.eKey.NWIFX_TCPPARAMS:
					return false;

				case NetConfigPacket.eKey.DISCOVERY_RSP:
				case NetConfigPacket.eKey.CONFIG_REQ:
				case NetConfigPacket.eKey.CONFIG_RSP:
                case NetConfigPacket.eKey.SUBSYS_DISCOVERY_RSP:
                case NetConfigPacket.eKey.STATUS_RSP:
				case NetConfigPacket.eKey.SWUPDATE_LOAD_REQ:
				case NetConfigPacket.eKey.SWUPDATE_STATUS_RSP:
				case NetConfigPacket.eKey.SUBSYSTEM_CONFIG_REQ:
				case NetConfigPacket.eKey.SUBSYSTEM_CONFIG_RSP:
				case NetConfigPacket.eKey.DEVICE_IDENTIFY_REQ:
                case NetConfigPacket.eKey.NWIFX_INFO:
                case NetConfigPacket.eKey.NWIFX_INFOLIST_RSP:
                case NetConfigPacket.eKey.BYE_RSP:
					return true;
                default:
                    return false;
            }
		}

        public void hexdump()
        {
            int counter = 0;
            for (int i= 0; i < Data.Length; i++)
            {
                counter++;
                if (counter == 8)
                {
                    counter = 0;
                }
            }
        }

		/// <summary>
		/// Hands each item from the current cursor to the end of the buffer to handler in order,
		/// and returns the handler's result for the last item; earlier results are dropped.
		/// parseKLV does the reading and reports whether bytes remain, and it runs at least once,
		/// so the cursor must sit on an item when this is called.
		/// </summary>
		public NetConfigPacket processRxMsg(NetConfigKLVProcessor handler, Object parseState)
		{
			NetConfigPacket responsePacket;

			while (parseKLV(handler, parseState, out responsePacket))
			{
				//no need to do anything in here.
			}

			return responsePacket;
		}

		/// <summary>
		/// Reads one header and a copy of its value, moving the cursor past the item before calling
		/// handler. Lengths are used as read; the range checks on them are in validateMessage.
		/// </summary>
		private bool parseKLV(NetConfigKLVProcessor handler, Object parseState, out NetConfigPacket responsePacket)
		{
			bool moreKLVs = false;

			eKey key = (eKey)this.ReadWord();
			short length = this.ReadWord();
			byte[] data = this.ReadData(length);

			responsePacket = handler(key, data, parseState);

			moreKLVs = (this.BytesRemaining > 0);

			return moreKLVs;
		}

		/// <summary>
		/// Looks for searchKey among top-level items from the current cursor on, using PeekWord so
		/// the cursor does not move. It hops over each value by its length and never looks inside
		/// containers: in the 9-byte example above, searching for HOP_COUNT from 0 reads key 2,
		/// jumps to 9 and returns false although key 6 is nested there. A negative length ends the
		/// search with false.
		/// </summary>
		public bool ContainsKey(eKey searchKey)
		{
			int startPosition = m_currDataOffset;
			int wordSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.Int16));

			while (startPosition >= 0 && startPosition + wordSize <= TotalLength)
			{
                eKey key = (eKey)this.PeekWord(startPosition);
                if (key == searchKey)
                    return true;
                else
                {
                    startPosition += wordSize;
                    if (startPosition + wordSize > TotalLength)
                        return false;
                    short len = this.PeekWord(startPosition);
                    if (len < 0)
                        return false;
                    startPosition += wordSize;
                    startPosition += len;
                }
			}
			return false;
		}

		/// <summary>
		/// Writes the key as a 16-bit network-order word and returns the offset it was written at.
		/// </summary>
		public int GenerateWord(eKey keyWord)
		{
			return base.GenerateWord((short)keyWord);
		}

        /// <summary>
        /// Starts an item whose value is written afterwards: container keys get the key and a zero
        /// length, and the offset of that length word is returned for SetWord to overwrite once the
        /// nested items are written. HOP_COUNT is written whole here, as length 1 and value 0.
        /// SVR1_NWADDR_DATA and SVR2_NWADDR_DATA write nothing and return 0, which never names a
        /// real length offset, since a length word sits at least 2 bytes after its key. Other keys
        /// throw.
        /// </summary>
        public int generateKLV(eKey key)
        {
            int storedPos = 0;
            switch (key)
            {
                case eKey.DISCOVERY_REQ:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.DISCOVERY_RSP:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.CONFIG_REQ:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.CONFIG_RSP:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.STATUS_RSP:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.HOP_COUNT:
                    {
                        GenerateWord(key);
                        byte data = 0;
                        storedPos = base.GenerateWord((short)System.Runtime.InteropServices.Marshal.SizeOf(data));
                        GenerateByte(data);
                    }
                    break;
                case eKey.SUBSYS_DISCOVERY_RSP:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.DEVICE_IDENTIFY_REQ:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.SWUPDATE_STATUS_RSP:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.BYE_RSP:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.NWIFX_INFOLIST_REQ:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.NWIFX_INFOLIST_RSP:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.NWIFX_INFO:
                    GenerateWord(key);
                    storedPos = GenerateWord(0);
                    break;
                case eKey.SVR1_NWADDR_DATA:
                case eKey.SVR2_NWADDR_DATA:
                    break;
                default:
                    {
                        throw new System.Exception(String.Format("Internal Error:  {0} is not supported.", key.ToString()));
                    }
            }

            return storedPos;
        }

        /// <summary>
        /// Writes the item for key from the matching tDeviceInfo field. Most cases pass the field
        /// to the typed overload chosen by the field's type; that overload writes header and value,
        /// and throws if it does not accept the key. SVR1_NWADDR_DATA and SVR2_NWADDR_DATA write
        /// nothing and return 0.
        /// </summary>
        public int generateKLV(eKey key, tDeviceInfo deviceInfo)
        {
            int storedPos = 0;
            switch (key)
            {
                case eKey.DEV_MAC_ADDR:
                    {
                        GenerateWord(key);
                        // The length is Constants.NUM_MAC_BYTES, and that many bytes are copied
                        // from macAddr starting at index 0.
                        storedPos = base.GenerateWord(Constants.NUM_MAC_BYTES);
                        for (int i = 0; i < Constants.NUM_MAC_BYTES; i++)
                            GenerateByte(deviceInfo.macAddr[i]);
                    }
                    break;
                case eKey.DEV_CLASS_ID:   
                    storedPos = generateKLV(key, deviceInfo.deviceClassId);
                    break;
                case eKey.SW_APP_NAME:
                    storedPos = generateKLV(key, deviceInfo.swApplication);
                    break;
                case eKey.SW_APP_VER:
                    storedPos = generateKLV(key, deviceInfo.swVersion);
                    break;
                case eKey.SW_APP_DATE:
                    storedPos = generateKLV(key, deviceInfo.swReleaseDate);
                    break;
                case eKey.DEV_NAME:
                    storedPos = generateKLV(key, deviceInfo.deviceName);
                    break;
                case eKey.DEV_DESCRIPTION:
                    storedPos = generateKLV(key, deviceInfo.deviceDescription);
                    break;
                case eKey.SYS_DESCRIPTION:
                    storedPos = generateKLV(key, deviceInfo.systemwideDescription);
                    break;
                case eKey.PRIMARY_NET:
                case eKey.SECONDARY_NET:
                case eKey.TERTIARY_NET:
                    {
                        // PRIMARY_NET, SECONDARY_NET and TERTIARY_NET select net[0], net[1] and
                        // net[2].
                        int nicIndex = 0;//default to primary NIC;

                        if (key == eKey.SECONDARY_NET)
                            nicIndex = 1;
                        if (key == eKey.TERTIARY_NET)
                            nicIndex = 2;

                        GenerateWord(key);
                        // The length is three times the size of the address field's type, for
                        // address, mask and gateway; with a 4-byte field that is 12 bytes, each
                        // DWord in network order.
                        storedPos = base.GenerateWord((short)(System.Runtime.InteropServices.Marshal.SizeOf(deviceInfo.net[nicIndex].ipAddr) * 3));
                        GenerateDWord(deviceInfo.net[nicIndex].ipAddr);
                        GenerateDWord(deviceInfo.net[nicIndex].ipMask);
                        GenerateDWord(deviceInfo.net[nicIndex].ipGateway);
                    }
                    break;
                case eKey.PART_NUMBER:
                    storedPos = generateKLV(key, deviceInfo.partNumber);
                    break;
                case eKey.SERIAL_NUMBER:
                    storedPos = generateKLV(key, deviceInfo.serialNumber);
                    break;
                case eKey.HARDWARE_REVISION_NUMBER:
                    storedPos = generateKLV(key, deviceInfo.hwVersion);
                    break;
                case eKey.ASSET_TAG:
                    storedPos = generateKLV(key, deviceInfo.assetTag);
                    break;
                case eKey.DEV_LOCATION:
                    storedPos = generateKLV(key, deviceInfo.location);
                    break;

                case eKey.NWIFX_ORDINAL:
                    storedPos = generateKLV(key, deviceInfo.primaryNicOrdinal);
                    break;
                case eKey.NWIFX_TYPE:
                    storedPos = generateKLV(key, deviceInfo.primaryNicType);
                    break;
                case eKey.NWIFX_NAME:
                    storedPos = generateKLV(key, deviceInfo.primaryNicName);
                    break;
                case eKey.NWIFX_DHCP:
                    // Sent as one byte through the byte overload: 1 when the flag is set, 0 when
                    // it is not.
                    byte value = (byte)(deviceInfo.primaryNicDHCP ? 0x01 : 0x00);
                    storedPos = generateKLV(key, value);
                    break;

                case eKey.SVR1_NWADDR_DATA:
                case eKey.SVR2_NWADDR_DATA:
                    break;

                case eKey.SUBSYS_INSTALLED:
                case eKey.SUBSYS_ONLINE:
                case eKey.SUBSYS_DISCOVERY_REQ:
                case eKey.SUBSYS_DISCOVERY_RSP:
                case eKey.STATUS_REQ:
                case eKey.STATUS_RSP:
                case eKey.SUBSYS_IDENTIFIER:
                case eKey.SWUPDATE_LOAD_REQ:
                case eKey.SWUPDATE_STATUS_REQ:
                case eKey.SWUPDATE_STATUS_RSP:
                case eKey.SWUPDATE_BYTECOUNT:  
                default:
                    {
                        throw new System.Exception(String.Format("Internal Error:  {0} is not supported.", key.ToString()));
                    }
            }

            return storedPos;
        }

        /// <summary>
        /// Key, length 4, then the value in network order, so 0x01020304 becomes 01 02 03 04.
        /// </summary>
        public int generateKLV(eKey key, uint value)
        {
            int storedPos = 0;
            switch (key)
            {
                case eKey.DEV_CLASS_ID:
                case eKey.SUBSYS_INSTALLED:
                case eKey.SUBSYS_ONLINE:
                case eKey.SUBSYS_IDENTIFIER:
                case eKey.SWUPDATE_BYTECOUNT:
                    GenerateWord(key);
                    storedPos = base.GenerateWord((short)System.Runtime.InteropServices.Marshal.SizeOf(value));
                    GenerateDWord(value);
                    break;

                default:
                    {
                        throw new System.Exception(String.Format("Internal Error:  {0} is not supported.", key.ToString()));
                    }
            }

            return storedPos;
        }
        /// <summary>
        /// Key, length 2, then the value in network order.
        /// </summary>
        public int generateKLV(eKey key, short value)
        {
            int storedPos = 0;
            switch (key)
            {
                case eKey.DURATION:
                case eKey.DEVICE_CAPABILITY_DATA:
                    GenerateWord(key);
                    storedPos = base.GenerateWord((short)System.Runtime.InteropServices.Marshal.SizeOf(value));
                    base.GenerateWord(value);
                    break;

                default:
                    {
                        throw new System.Exception(String.Format("Internal Error:  {0} is not supported.", key.ToString()));
                    }
            }

            return storedPos;
        }
        /// <summary>
        /// Key, length 1, then the byte.
        /// </summary>
        public int generateKLV(eKey key, byte value)
        {
            int storedPos = 0;
            switch (key)
            {
                case eKey.HOP_COUNT:
                case eKey.PERCENT_COMPLETE:
                case eKey.REBOOT_WHEN_COMPLETE:
                case eKey.NWIFX_ORDINAL:
                case eKey.NWIFX_DHCP:
                case eKey.NWIFX_STATUS:
                    GenerateWord(key);
                    storedPos = base.GenerateWord((short)System.Runtime.InteropServices.Marshal.SizeOf(value));
                    GenerateByte(value);
                    break;
                default:
                    {
                        throw new System.Exception(String.Format("Internal Error:  {0} is not supported.", key.ToString()));
                    }
            }
    

            return storedPos;
        }
        /// <summary>
        /// Writes the string's ASCII bytes with no terminator, so the length word equals the byte
        /// count: "abc" gives the key, 00 03, then 61 62 63. Characters outside ASCII become '?'
        /// bytes, and GetStringLength encodes the same way, so the count matches the bytes written.
        /// </summary>
        public int generateKLV(eKey key, string value)
        {
            int storedPos = 0;
            switch (key)
            {
                case eKey.SW_APP_NAME:
                case eKey.SW_APP_VER:
                case eKey.SW_APP_DATE:
                case eKey.DEV_DESCRIPTION:
                case eKey.SYS_DESCRIPTION:
                case eKey.DEV_NAME:
                case eKey.PART_NUMBER:
                case eKey.SERIAL_NUMBER:
                case eKey.HARDWARE_REVISION_NUMBER:
                case eKey.FILENAME:
                case eKey.ASSET_TAG:
                case eKey.DEV_LOCATION:
                case eKey.NWIFX_DESCRIPTION:
                case eKey.NWIFX_TYPE:
                case eKey.NWIFX_NAME:
                    GenerateWord(key);
                    storedPos = base.GenerateWord((short)GetStringLength(value));
                    GenerateString(value);
                    break;
                default:
                    {
                        throw new System.Exception(String.Format("Internal Error:  {0} is not supported.", key.ToString()));
                    }
            }

            return storedPos;
        }
	}
}
