/*
 * Checks single rules, one checksum at a time. They cover how a normal sum splits its range into
 * words and truncates, where the fill byte is used, and how extended linear address records are
 * read and written. They also check how a range that is not a whole number of 32-byte records is
 * written, and that CRC-32 ranges may lie in later address ranges. Most tests read the value from
 * GetChecksum, while the record tests also call WriteBinaryFile and compare the output lines.
 */
using System.IO;
using Xunit;

namespace ChecksumMateNamespace.Tests
{
	// The rules that the checksums and the image files rest on.
	public class RuleTests
	{
		/// <summary>
		/// The range holds the sixteen bytes F0..FF. Summed byte by byte they give 0xF78, of which
		/// 0x78 is kept. Read as little-endian 4-byte words, the low bytes give 0xF0+0xF4+0xF8+0xFC
		/// = 0x3D8, keeping D8 and carrying 3 into the next byte, which builds 0xE7E3DFD8.
		/// </summary>
		[Theory]
		[InlineData(1, 0x78UL)]
		[InlineData(4, 0xE7E3DFD8UL)]
		[InlineData(8, 0xF7F5F3F1EFEDEBE8UL)]
		public void NormalSumAddsWordsOfItsSizeAndKeepsOnlyThatSize( int size, ulong expected )
		{
			string config = Files.Config("input.hex", ":10000000F0F1F2F3F4F5F6F7F8F9FAFBFCFDFEFF78\n:00000001FF\n",
				"<AddressRange start=\"0000\" end=\"001F\"/>" +
				"<ChecksumRange start=\"0000\" end=\"000F\"/>" +
				"<Checksum type=\"normal\" byte=\"" + size + "\" fillbyte=\"FF\" address=\"0010\" createfile=\"no\"/>");
			
			Assert.Equal(expected, Files.Calculate(config).GetChecksum());
		}
		
		[Fact]
		public void FillByteStandsWhereTheImageHasNoData()
		{
			string config = Files.Config("input.hex", ":0100000001FE\n:00000001FF\n",
				"<AddressRange start=\"0000\" end=\"001F\"/>" +
				"<ChecksumRange start=\"0000\" end=\"000F\"/>" +
				"<Checksum type=\"normal\" byte=\"1\" fillbyte=\"A5\" address=\"0010\" createfile=\"no\"/>");
			
			// Only address 0000 holds data, so the sum is 1 + 15 * 0xA5 = 0x9AC, truncated to
			// 0xAC.
			Assert.Equal(0xACUL, Files.Calculate(config).GetChecksum());
		}
		
		[Fact]
		public void HexExtendedLinearAddressRecordsAreReadAndWritten()
		{
			// The first record lands at 8000. The type 04 record then moves the records after it
			// to 0x10000, where 33 and 44 sum to 0x77.
			string config = Files.Config("input.hex", ":0280000011224B\n:020000040001F9\n:02000000334487\n:00000001FF\n",
				"<AddressRange start=\"8000\" end=\"801F\"/>" +
				"<AddressRange start=\"10000\" end=\"1001F\"/>" +
				"<ChecksumRange start=\"10000\" end=\"10001\"/>" +
				"<Checksum type=\"normal\" byte=\"1\" fillbyte=\"00\" address=\"1001F\" createfile=\"yes\"/>");
			
			ChecksumMate checksumMate = Files.Calculate(config);
			checksumMate.WriteBinaryFile();
			
			Assert.Equal(0x77UL, checksumMate.GetChecksum());
			// The writer emits the extended address record before the second range, and the
			// checksum 77 lands in the range's last byte at 1001F.
			Assert.Equal(new[] {
				":2080000011220000000000000000000000000000000000000000000000000000000000002D",
				":020000040001F9",
				":200000003344000000000000000000000000000000000000000000000000000000000077F2" }, Files.Output(config, "hex"));
		}
		
		/// <summary>
		/// 0000-0009 holds 10 bytes and 10000-10013 holds 20, so each range ends in one short
		/// record. These show as lengths 0x0A and 0x14 in hex, and as counts 0x0F and 0x19 in S19,
		/// which include the address and checksum bytes. The byte sum stored at 0009 is 0x1DD, kept
		/// as DD, for the hex image. For the S19 image it is 0x505, kept as 05, because five FF
		/// fill bytes are added.
		/// </summary>
		[Theory]
		[InlineData("input.hex", ":090000003132333435363738391A\n:00000001FF\n", new[] {
			":0A000000313233343536373839DD3C", ":020000040001F9", ":14000000FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00" })]
		[InlineData("input.s19", "S107000001020304EE\nS2060100000A0BE3\nS9030000FC\n", new[] {
			"S30F0000000001020304FFFFFFFFFF05E6", "S319000100000A0BFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE2" })]
		public void ARangeThatIsNoMultipleOfTheRecordSizeEndsInAShortRecord( string imageName, string image, string[] expected )
		{
			string config = Files.Config(imageName, image,
				"<AddressRange start=\"0000\" end=\"0009\"/>" +
				"<AddressRange start=\"10000\" end=\"10013\"/>" +
				"<ChecksumRange start=\"0000\" end=\"0008\"/>" +
				"<Checksum type=\"normal\" byte=\"1\" fillbyte=\"FF\" address=\"0009\" createfile=\"yes\"/>");
			
			Files.Calculate(config).WriteBinaryFile();
			
			Assert.Equal(expected, Files.Output(config, Path.GetExtension(imageName).Substring(1)));
		}
		
		[Fact]
		public void Crc32OnTheSecondAddressRangeUsesTheFixedCvnBytes()
		{
			string config = Files.Config("input.hex",
				":020000040001F9\n:100000000102030405060708090A0B0C0D0E0F1068\n:100010001112131415161718191A1B1C1D1E1F2058\n" +
				":100020002122232425262728292A2B2C2D2E2F3048\n:100030003132333435363738393A3B3C3D3E3F4038\n" +
				":100040004142434445464748494A4B4C4D4E4F5028\n:100050005152535455565758595A5B5C5D5E5F6018\n" +
				":100060006162636465666768696A6B6C6D6E6F7008\n:080070007172737475767778E4\n:00000001FF\n",
				"<AddressRange start=\"0000\" end=\"001F\"/>" +
				"<AddressRange start=\"10000\" end=\"1007F\"/>" +
				"<ChecksumRange start=\"10000\" end=\"10077\"/>" +
				"<Checksum type=\"crc32\" byte=\"4\" fillbyte=\"FF\" address=\"0010\" createfile=\"no\"/>");
			
			// The expected CRC covers 10000-10077, the first 0x78 bytes after the extended address
			// record, while the checksum itself is stored in the first range.
			Assert.Equal(0xABB878A1UL, Files.Calculate(config).GetChecksum());
		}
		
		[Fact]
		public void Crc32ReadsARangeInTheThirdAddressRange()
		{
			string config = Files.Config("input.hex", ":020000040001F9\n:090000003132333435363738391A\n:00000001FF\n",
				"<AddressRange start=\"7000\" end=\"703F\"/>" +
				"<AddressRange start=\"8000\" end=\"80FF\"/>" +
				"<AddressRange start=\"10000\" end=\"1007F\"/>" +
				"<ChecksumRange start=\"10000\" end=\"10008\"/>" +
				"<Checksum type=\"crc32\" byte=\"4\" fillbyte=\"FF\" address=\"7000\" createfile=\"no\"/>");
			
			// These are the same nine bytes as in the hex program test, so getting the same CRC
			// shows that the third address range is read like the first.
			Assert.Equal(0xCBF43926UL, Files.Calculate(config).GetChecksum());
		}
	}
}
