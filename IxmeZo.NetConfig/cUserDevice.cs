/*
 * Base class for a device whose platform operations subclasses supply, plus a static registry
 * shared by all instances. Slots 0 to 32 of pLocalDevices hold installed devices. Indices 1 to 32
 * also own bits 0 to 31 of two masks, one for installed and one for online; index 0 has a slot but
 * no bit. install and remove update the slot and both masks together, setOnline and setOffline
 * change only the online bit, and the static getters read the slots and masks.
 */
using System;
using System.Net;

namespace IxmeZo.NetConfig
{
    public abstract class cUserDevice
    {
        /// <summary>
        /// Bit (index - 1) is set while a device is installed at that index: index 3 maps to 1
        /// &lt;&lt; 2 = 0x4, and index 32 to 0x80000000.
        /// </summary>
        private static uint subsystemBitMask = 0;
        private static uint subsystemOnlineBitMask = 0;

        /// <summary>
        /// Indexed by device index. The 33 slots cover index 0 plus the 32 indices that have mask
        /// bits; a larger or negative index fails on the array access.
        /// </summary>
        private static cUserDevice[] pLocalDevices = new cUserDevice[33];

        protected int mDeviceIndex;
        /// <summary>
        /// Created empty by the constructor; getDeviceInfo returns it while this instance holds its
        /// slot.
        /// </summary>
        protected tDeviceInfo info;

        public abstract void createDeviceInfo();
        public abstract void wait(int nMilliseconds);
        public abstract void setIpAddress(int nicNum, uint addr);
        public abstract void setSubnetMask(int nicNum, uint addr);
        public abstract void setGatewayAddress(int nicNum, uint addr);
        public abstract void setSystemwideDescription(string sysDescription);
        public abstract void setAssetTag(string assetTag);
        public abstract void setLocation(string location);
        public abstract void updateSoftware(System.Net.EndPoint sourceAddress, string filename, uint byteCount);

        public abstract void identifyYourself(int durationInSeconds);
        public abstract uint getSoftwareLoadStatus();

        public abstract void resetDevice();

        //Getters

        public abstract uint getIpAddress(int nicNum);
        public abstract uint getSubnetMask(int nicNum);
        public abstract uint getGatewayAddress(int nicNum);

        public abstract string getDeviceDescription();

        public abstract string getDeviceName();

        public abstract string getSystemwideDescription();

        public abstract UInt32 getClassId();
        public abstract string getSwApplication();
        public abstract string getSwVersion();
        public abstract string getSwDate();

        public abstract string getPartNumber();
        public abstract string getSerialNumber();
        public abstract string getHwVersion();
        public abstract string getAssetTag();
        public abstract string getLocation();

        public abstract bool configComplete(out bool bSignificantIPConfigurationChange);

        /*new methods of nic extensions*/
        public abstract int getNumNics();
        public abstract bool setDeviceName(string deviceName);
        public abstract void setPrimaryNetworkInterfaceID(string nicID);
        public abstract void setPrimaryNetworkinterface(byte[] macAddress);
        public abstract string isMACAddressMatching(byte[] macAddress);
        public abstract void enableDHCP();
        public abstract String getNetworkInterfaceIdForIPAddress(String ipAddress);
        public abstract nicInfo[] getCurrentNicInfoList();


        public cUserDevice(int deviceIndex)
        {
            mDeviceIndex = deviceIndex;

            info = new tDeviceInfo();
        }

        /// <summary>
        /// The finalizer clears this index's slot and bits only while this instance still holds the
        /// slot, not when another instance has since been installed at the same index.
        /// </summary>
        ~cUserDevice()
        {
            if (pLocalDevices[mDeviceIndex] == this)
            {
                this.setOffline();
                this.remove();
            }
        }

        /// <summary>
        /// Replaces whatever device held this slot and marks the index installed but offline, so
        /// after installing, setOnline must be called again.
        /// </summary>
        public void install()
        {
            pLocalDevices[mDeviceIndex] = this;

            if (mDeviceIndex > 0)
            {
                uint bitMask = (uint)(1 << (mDeviceIndex - 1));
                subsystemBitMask |= bitMask;

                subsystemOnlineBitMask &= ~bitMask;
            }
        }
        /// <summary>
        /// Clears the slot and both bits whether or not this instance is the one held there.
        /// </summary>
        public void remove()
        {
            pLocalDevices[mDeviceIndex] = null;

            if (mDeviceIndex > 0)
            {
                uint bitMask = (uint)(1 << (mDeviceIndex - 1));
                subsystemBitMask &= ~bitMask;

                subsystemOnlineBitMask &= ~bitMask;
            }
        }

        /// <summary>
        /// Sets the online bit without checking that the index is installed; index 0 has no bit, so
        /// this does nothing there.
        /// </summary>
        public void setOnline()
        {
            if (mDeviceIndex > 0)
            {
                uint bitMask = (uint)(1 << (mDeviceIndex - 1));
                subsystemOnlineBitMask |= bitMask;
            }
        }
        public void setOffline()
        {
            if (mDeviceIndex > 0)
            {
                uint bitMask = (uint)(1 << (mDeviceIndex - 1));
                subsystemOnlineBitMask &= ~bitMask;
            }
        }

        /// <summary>
        /// Reads the shared mask, so it reports whether any device is installed at this index, not
        /// necessarily this instance; index 0 always gives false.
        /// </summary>
        public bool isInstalled()
        {
            bool isInstalled = false;

            if (mDeviceIndex > 0)
            {
                uint bitMask = (uint)(1 << (mDeviceIndex - 1));
                uint subsystemInstalled = subsystemBitMask & bitMask;
                isInstalled = (subsystemInstalled != 0);
            }
            return isInstalled;
        }
        /// <summary>
        /// Same rule as isInstalled, applied to the online mask.
        /// </summary>
        public bool isOnline()
        {
            bool isOnline = false;

            if (mDeviceIndex > 0)
            {
                uint bitMask = (uint)(1 << (mDeviceIndex - 1));
                uint subsystemOnline = subsystemOnlineBitMask & bitMask;
                isOnline = (subsystemOnline != 0);
            }
            return isOnline;
        }

        /// <summary>
        /// Returns null for an empty slot; otherwise it returns the device's own tDeviceInfo
        /// object, not a copy.
        /// </summary>
        public static tDeviceInfo getDeviceInfo(uint deviceIndex)
        {
            cUserDevice userDevice = pLocalDevices[deviceIndex];

            if (userDevice != null)
                return userDevice.info;
            return null;
        }
        public static cUserDevice getDevice(uint deviceIndex)
        {
            return pLocalDevices[deviceIndex];
        }

        public static uint getSubSystemBitmask()
        {
            return subsystemBitMask;
        }
        public static uint getSubSystemOnlineBitMask()
        {
            return subsystemOnlineBitMask;
        }       
     };

}//end IxmeZo.NetConfig
