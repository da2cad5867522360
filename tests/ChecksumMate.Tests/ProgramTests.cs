/*
 * Runs whole jobs against small images in temporary folders. Most tests go through the assembly's
 * entry point with the console output captured, then compare the printed checksums and the
 * rewritten output file. The ChangeData test instead drives ChecksumMate's steps through
 * Files.Calculate and reads the checksum directly.
 */
using System;
using System.IO;
using Xunit;

namespace ChecksumMateNamespace.Tests
{
	// The jobs, through Program's entry point or ChecksumMate's steps in Program's order.
	public class ProgramTests
	{
		/// <summary>
		/// Captures everything the program prints while it runs with the given arguments, and
		/// returns it as one string.
		/// </summary>
		static string RunProgram( params string[] args )
		{
			StringWriter output = new StringWriter();
			TextWriter original = Console.Out;
			Console.SetOut(output);
			try
			{
				// args is wrapped in an object array so that Invoke passes it as Main's single
				// string[] parameter instead of spreading it over several parameters.
				typeof(ChecksumMate).Assembly.EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				// This is restored in finally so that a throwing run does not leave later tests
				// writing into this test's writer.
				Console.SetOut(original);
			}
			return output.ToString();
		}
		
		[Fact]
		public void WithoutArgumentPrintsUsageError()
		{
			string output = RunProgram();
			
			Assert.Contains("[Error] This program must have 1 argument", output);
			// No XML is read once the argument check fails.
			Assert.DoesNotContain("Read XML", output);
		}
		
		[Fact]
		public void HexImageChecksumsArePrintedAndWrittenLittleEndianAtTheirAddresses()
		{
			string config = Files.Config("input.hex",
				":090000003132333435363738391A\n:0400100001020304E2\n:00000001FF\n",
				"<AddressRange start=\"0000\" end=\"003F\"/>" +
				"<ChecksumRange start=\"0000\" end=\"0008\"/>" +
				"<RomTestChecksumRange0 start=\"0010\" end=\"0013\"/>" +
				"<RomTestChecksumRange1 start=\"0010\" end=\"0013\"/>" +
				"<CvnChecksumRange start=\"0010\" end=\"0013\"/>" +
				"<Checksum type=\"crc32\" byte=\"4\" fillbyte=\"FF\" address=\"0030\" createfile=\"yes\"/>" +
				"<RomTestChecksum0 type=\"normal\" byte=\"2\" fillbyte=\"FF\" address=\"0034\" createfile=\"no\"/>" +
				"<RomTestChecksum1 type=\"normal\" byte=\"1\" fillbyte=\"FF\" address=\"0036\" createfile=\"no\"/>" +
				"<CvnChecksum type=\"normal\" byte=\"4\" fillbyte=\"FF\" address=\"0038\" createfile=\"no\"/>");
			
			string output = RunProgram(config);
			
			Assert.Contains("Read XML data success", output);
			// 0x604 is the little-endian word sum 0x0201 + 0x0403 over 0010-0013. 0xA is the byte
			// sum 1+2+3+4. 0x4030201 is the same four bytes read as one little-endian word.
			Assert.Contains("Checksum = 0xCBF43926" + Environment.NewLine + "Calculate checksum success : Checksum = 0x604" + Environment.NewLine +
				"Calculate checksum success : Checksum = 0xA" + Environment.NewLine + "Calculate checksum success : Checksum = 0x4030201", output);
			Assert.Contains("Write binary file success", output);
			// Each value is written low byte first at its address: 2639F4CB at 0030, 0406 at 0034,
			// 0A at 0036 and 01020304 at 0038. Bytes with no data in 0000-003F take the fill byte
			// FF, which leaves two 32-byte records.
			Assert.Equal(new[] {
				":20000000313233343536373839FFFFFFFFFFFFFF01020304FFFFFFFFFFFFFFFFFFFFFFFF0C",
				":20002000FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF2639F4CB04060AFF01020304FFFFFFFF99" }, Files.Output(config, "hex"));
		}
		
		[Fact]
		public void S19ImageIsSummedAndWrittenBigEndian()
		{
			string config = Files.Config("input.s19",
				"S00600004844521B\nS107000001020304EE\nS2060100000A0BE3\nS9030000FC\n",
				"<AddressRange start=\"0000\" end=\"001F\"/>" +
				"<AddressRange start=\"10000\" end=\"1001F\"/>" +
				"<ChecksumRange start=\"0000\" end=\"0003\"/>" +
				"<RomTestChecksumRange0 start=\"10000\" end=\"10003\"/>" +
				"<Checksum type=\"normal\" byte=\"2\" fillbyte=\"FF\" address=\"0010\" createfile=\"yes\"/>" +
				"<RomTestChecksum0 type=\"normal\" byte=\"4\" fillbyte=\"FF\" address=\"10010\" createfile=\"no\"/>");
			
			string output = RunProgram(config);
			
			// Words are big-endian here, so 0x0102 + 0x0304 = 0x406. The range 10000-10003 holds
			// 0A 0B followed by two fill bytes, which gives 0xA0BFFFF as one word.
			Assert.Contains("Checksum = 0x406" + Environment.NewLine + "Calculate checksum success : Checksum = 0xA0BFFFF", output);
			Assert.Equal(new[] {
				"S3250000000001020304FFFFFFFFFFFFFFFFFFFFFFFF0406FFFFFFFFFFFFFFFFFFFFFFFFFFFFE0",
				"S325000100000A0BFFFFFFFFFFFFFFFFFFFFFFFFFFFF0A0BFFFFFFFFFFFFFFFFFFFFFFFFFFFFCB" }, Files.Output(config, "s19"));
		}
		
		[Fact]
		public void ChangeDataIsPatchedInBeforeTheChecksums()
		{
			string config = Files.Config("input.hex", ":020000000102FB\n:00000001FF\n",
				"<AddressRange start=\"0000\" end=\"001F\"/>" +
				"<ChangeData address=\"0000\" data=\"10,20\"/>" +
				"<ChecksumRange start=\"0000\" end=\"0001\"/>" +
				"<Checksum type=\"normal\" byte=\"1\" fillbyte=\"FF\" address=\"0010\" createfile=\"no\"/>");
			
			// The patch replaces 01 02 with 10 20 before summing, so the sum is 0x30 rather than
			// 3.
			Assert.Equal(0x30UL, Files.Calculate(config).GetChecksum());
		}
	}
}
