/*
 * Keeps a byte array and one cursor that each Generate and Read call advances. It serves either as
 * a transmit buffer filled from offset 0 or as a receive buffer over a given array. Multi-byte
 * numbers are stored in network byte order through IPAddress host/network conversion, so a value
 * written and read back comes out the same on any host. Sizes are not checked before indexing, so
 * reading or writing past the array end fails in the array access or copy.
 */
using System;
using System.Text;
using System.Net;

namespace IxmeZo.NetConfig
{
	public class PacketBuffer
	{
		/// <summary>
		/// Set by the constructor used; decides what Data returns.
		/// </summary>
		protected bool m_bTransmit;
        protected byte[] m_Data;
		protected int m_currDataOffset;

		public PacketBuffer(int maxTransmitLength)
		{
			m_Data = new byte[maxTransmitLength];
			m_currDataOffset = 0;
			m_bTransmit = true;
		}
        public PacketBuffer(byte[] receivedData)
		{
			m_Data = receivedData;
			m_currDataOffset = 0;
			m_bTransmit = false;
		}

        public int CurrentPosition
		{
			get { return m_currDataOffset; }
		}

		public int TotalLength
		{
			get { return m_Data.Length; }
		}

		public int BytesRemaining
		{
			get { return TotalLength - CurrentPosition; }
		}

        /// <summary>
        /// In transmit mode, only the bytes written so far (0 up to the cursor) are copied out. In
        /// receive mode, the array itself is returned, so changes to it show in this buffer.
        /// </summary>
        public byte[] Data
		{
			get {
                if (m_bTransmit)
                {
                    byte[] theBytes = new byte[m_currDataOffset];
                    Buffer.BlockCopy(m_Data, 0, theBytes, 0, m_currDataOffset);
                    return theBytes;
                }
                else
                    return m_Data;	
            }
		}

		private short htons(short hostData)
		{
			return IPAddress.HostToNetworkOrder(hostData);
		}
		private int htonl(int hostData)
		{
			return IPAddress.HostToNetworkOrder(hostData);
		}
        /// <summary>
        /// The casts reinterpret the same 32 bits, so the signed byte swap also serves unsigned
        /// values.
        /// </summary>
        private uint htonl(uint hostDataU)
        {
            int hostDataI = (int)hostDataU;
            int networkDataI = htonl(hostDataI);
            uint networkDataU = (uint)networkDataI;
            return networkDataU;
        }
		private short ntohs(short networkData)
		{
			return IPAddress.NetworkToHostOrder(networkData);
		}
		private int ntohl(int networkData)
		{
			return IPAddress.NetworkToHostOrder(networkData);
		}
        private uint ntohl(uint networkData)
        {
            int networkDataI = (int)networkData;
            int hostDataI = ntohl(networkDataI);
            uint hostDataU = (uint)hostDataI;
            return hostDataU;
        }

        public int GenerateByte(byte data)
		{
			int startPosition = m_currDataOffset;
			m_Data[m_currDataOffset++] = data;
			return startPosition;
		}

        public int GenerateWord(short data)
		{
			int startPosition = m_currDataOffset;
			SetWord(data, m_currDataOffset);
            m_currDataOffset += System.Runtime.InteropServices.Marshal.SizeOf(data);
			return startPosition;
		}

        /// <summary>
        /// Writes at any offset without moving the cursor, so a length word reserved earlier can be
        /// filled in; 0x0102 is stored as 01 02.
        /// </summary>
        public void SetWord(short data, int iPosition)
        {
            short networkData = htons(data);
			byte[] dataBytes = BitConverter.GetBytes(networkData);
            for (int i = 0; i < dataBytes.Length; i++)
            {
				m_Data[iPosition + i] = dataBytes[i];
            }
        }

        public int GenerateDWord(uint data)
        {
            return GenerateDWord((int)data);
        }

        public int GenerateDWord(int data)
		{
			int startPosition = m_currDataOffset;

			int netData = htonl(data);
			byte[] dataBytes = BitConverter.GetBytes(netData);
            for (int i = 0; i < dataBytes.Length; i++)
            {
                m_Data[m_currDataOffset + i] = dataBytes[i];
            }
			m_currDataOffset += dataBytes.Length;

			return startPosition;
		}


        public int GetStringLength(string stringData)
        {
            return System.Text.Encoding.ASCII.GetBytes(stringData).Length;
        }
		public int GenerateString(string stringData)
		{
			int startPosition = m_currDataOffset;
			byte[] inBytes = System.Text.Encoding.ASCII.GetBytes(stringData);
			Buffer.BlockCopy(inBytes, 0, m_Data, m_currDataOffset, inBytes.Length);
			m_currDataOffset += inBytes.Length;
			return startPosition;
		}


        public byte ReadByte()
		{
			byte value = m_Data[m_currDataOffset];
            m_currDataOffset += System.Runtime.InteropServices.Marshal.SizeOf(value);
			return value;
		}

        /// <summary>
        /// Reads two bytes as stored and swaps them to host order: bytes 00 05 give 5.
        /// </summary>
        public short ReadWord()
		{
			short networkValue = BitConverter.ToInt16(m_Data, m_currDataOffset);
            m_currDataOffset += System.Runtime.InteropServices.Marshal.SizeOf(networkValue);
			short value = this.ntohs(networkValue);
			return value;
		}

        /// <summary>
        /// Same as ReadWord, but at the given offset and without moving the cursor.
        /// </summary>
        public short PeekWord(int offset)
        {
            short networkValue = BitConverter.ToInt16(m_Data, offset);
            short value = this.ntohs(networkValue); 
            return value;
        }

        public uint ReadDWord()
		{
			uint networkValue = BitConverter.ToUInt32(m_Data, m_currDataOffset);
            m_currDataOffset += System.Runtime.InteropServices.Marshal.SizeOf(networkValue);
            uint value = this.ntohl(networkValue);
			return value;
		}

		public string ReadString(int stringLen)
		{
			string value = System.Text.Encoding.ASCII.GetString(m_Data, m_currDataOffset, stringLen);
            m_currDataOffset += stringLen;
			return value;
		}

		/// <summary>
		/// Returns a new array holding a copy of the bytes; a length of 0 gives an empty array and
		/// leaves the cursor in place.
		/// </summary>
		public byte[] ReadData(short dataLength)
		{
			byte[] dataBytes = new byte[dataLength];
			System.Buffer.BlockCopy(m_Data, m_currDataOffset, dataBytes, 0, dataLength);
			m_currDataOffset += dataLength;
			return dataBytes;
		}
	};
} //namespace IxmeZo.NetConfig
