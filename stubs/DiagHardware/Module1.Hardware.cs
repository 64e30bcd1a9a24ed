// Stands in for the appliance hardware that DiagGlue's Module1 reaches through its native device calls:
// the I2C buses with the 256-byte board-info EEPROM at 0xA2 on bus 2 (blank bytes read 0xFF), each
// channel's boot progress and the platform id. It keeps them as files under
// $STUBS_STATE_DIR/appliance: eeprom-2-a2.bin, boot<channel> and platformid (decimal numbers, 0 when
// missing). Compiled into DiagGlue in place of the native device code.
using System;
using System.IO;

internal partial class Module1
{
	static string ApplianceFile(string name)
	{
		string dir = Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? ".", "appliance");
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, name);
	}

	static uint ApplianceNumber(string name)
	{
		string file = ApplianceFile(name);
		return File.Exists(file) ? uint.Parse(File.ReadAllText(file).Trim()) : 0u;
	}

	static byte[] BoardInfoEEprom(uint bus, byte slave)
	{
		if (bus != 2u || slave != 162)
		{
			return null;
		}

		byte[] rom = new byte[256];
		string file = ApplianceFile("eeprom-2-a2.bin");
		byte[] kept = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
		for (int i = 0; i < rom.Length; i++)
		{
			rom[i] = i < kept.Length ? kept[i] : (byte)0xFF;
		}

		return rom;
	}

	internal static unsafe status ReadI2C(uint bus, byte slave, byte offset, byte* data, uint count)
	{
		byte[] rom = BoardInfoEEprom(bus, slave);
		if (rom == null)
		{
			return status.STATUS_FAIL;
		}

		for (uint i = 0; i < count; i++)
		{
			data[i] = rom[(byte)(offset + i)];
		}

		return status.STATUS_SUCCESS;
	}

	internal static status WriteI2C(uint bus, byte slave, byte offset, byte value, uint count)
	{
		byte[] rom = BoardInfoEEprom(bus, slave);
		if (rom == null)
		{
			return status.STATUS_FAIL;
		}

		rom[offset] = value;
		File.WriteAllBytes(ApplianceFile("eeprom-2-a2.bin"), rom);
		return status.STATUS_SUCCESS;
	}

	internal static int GetDetailBootProgress(uint chan)
	{
		return (int)ApplianceNumber("boot" + chan);
	}

	internal static uint GetPlatformIDExt()
	{
		return ApplianceNumber("platformid");
	}
}
