/*
 * Patches a firmware image with checksums and writes it back out. ReadXmlFile must run first: the
 * XML reader fills the public fields with the input and output file, the address ranges, the patch
 * data and four checksum setups. CalculateChecksum then loads the input file into a DataBuffer and
 * applies the patches. It computes the main, ROM TEST, ROM TEST C1 and CVN checksums in that
 * order, and stores only the main one in the buffer at that point. WriteBinaryFile stores the
 * other three and writes the buffer out, so it depends on the buffer that CalculateChecksum built.
 */
using System;
namespace ChecksumMateNamespace
{
	using System.Collections;
	
	/// <summary>
	/// Holds the configuration, the working buffer and the four checksum results for a single run.
	/// </summary>
	class ChecksumMate
	{
		public ChecksumMate()
		{
		}
		
		// ??? ????? ???? ? ??????? (?? ?????? ????)
		
		
		// XML ? ??????
		
		public string infoProject;
		
		// ????? ?????
		
		public FileFormat inputFileFormat;
		/// <summary>
		/// Input file path; its format also sets the byte order used for every checksum, little for
		/// Hex and big for S19.
		/// </summary>
		public string inputFileFile;
		public FileFormat outputFileFormat;
		public string outputFileFile;
		
		// ??????? ??? ??
		
		public ArrayList addressRangeStartList = new ArrayList();
		/// <summary>
		/// Inclusive end addresses matching addressRangeStartList entry by entry; together they
		/// decide which addresses the buffer can hold.
		/// </summary>
		public ArrayList addressRangeEndList = new ArrayList();
		
		// ??????? ??? ???
		
		public ArrayList checksumRangeStartList = new ArrayList();
		/// <summary>
		/// Each checksum pair of lists is matched by index, and each pair names inclusive address
		/// ranges summed in list order.
		/// </summary>
		public ArrayList checksumRangeEndList = new ArrayList();
		public ArrayList romTestChecksumRangeStartList = new ArrayList();
		public ArrayList romTestChecksumRangeEndList = new ArrayList();
		public ArrayList romTestC1ChecksumRangeStartList = new ArrayList();
		public ArrayList romTestC1ChecksumRangeEndList = new ArrayList();
		public ArrayList cvnChecksumRangeStartList = new ArrayList();
		public ArrayList cvnChecksumRangeEndList = new ArrayList();
		
		// ?? ???? ?? ??
		
		public ArrayList changeDataAddressList = new ArrayList();
		/// <summary>
		/// Comma-separated hex byte strings matched by index with changeDataAddressList; each
		/// string is written from its address upward.
		/// </summary>
		public ArrayList changeDataDataList = new ArrayList();
		
		// ???, ???, ?? ? ???
		
		public ChecksumType checksumType;
		/// <summary>
		/// Width of the stored checksum in bytes; it drives both the masking and the number of
		/// bytes written back.
		/// </summary>
		public byte checksumByte;
		public byte checksumFillByte;
		/// <summary>
		/// Buffer address of the first stored byte of the main checksum.
		/// </summary>
		public UInt64 checksumAddress;
		public bool checksumCreateFile;
		public ChecksumType romTestChecksumType;
		public byte romTestChecksumByte;
		public byte romTestChecksumFillByte;
		public UInt64 romTestChecksumAddress;
		public bool romTestChecksumCreateFile;
		public ChecksumType romTestC1ChecksumType;
		public byte romTestC1ChecksumByte;
		public byte romTestC1ChecksumFillByte;
		public UInt64 romTestC1ChecksumAddress;
		public bool romTestC1ChecksumCreateFile;
		public ChecksumType cvnChecksumType;
		public byte cvnChecksumByte;
		public byte cvnChecksumFillByte;
		public UInt64 cvnChecksumAddress;
		public bool cvnChecksumCreateFile;
		
		// ??? ? ?? ?????? ???
		
		private ChecksumMateXmlReader xmlReader = new ChecksumMateXmlReader();
		private ChecksumCalculator checksumCalculator = new ChecksumCalculator();
		private DataBuffer dataBuffer = new DataBuffer();
		private HexFileReader hexFileReader = new HexFileReader();
		private HexFileWriter hexFileWriter = new HexFileWriter();
		private S19FileReader s19FileReader = new S19FileReader();
		private S19FileWriter s19FileWriter = new S19FileWriter();
		/// <summary>
		/// Holds the main checksum after CalculateChecksum; the other three fields hold their own
		/// results the same way.
		/// </summary>
		private UInt64 checksum = 0;  // 40? ???? ??? ? ????. ??? 0?? ??
		private UInt64 romTestChecksum = 0;
		private UInt64 romTestC1Checksum = 0;
		private UInt64 cvnChecksum = 0;
		/// <summary>
		/// Splits patch strings on commas only, so a value such as "12, AB" leaves a space in its
		/// token.
		/// </summary>
		private	char[] delimiter = { ',' };
		private string[] tokens;

		
		// ???? XML ??? ???
		public int ReadXmlFile( String file )
		{
			// The reader writes straight into this object's public fields; the return value is
			// always 0.
			xmlReader.Read( file, this );
			
			return 0;
		}
		
		// ???? ??
		
		public int CalculateChecksum( )
		{
			// Address and data are scratch values for the patch loop below.
			UInt64 address;
			string data;
			
			// ?? ? ? ?? ??(? ?? ???,?? ?? ?? ??)???? ????
			
			dataBuffer.Init( addressRangeStartList, addressRangeEndList, checksumFillByte );
			
			// Formats other than Hex or S19 load nothing, so the buffer stays at checksumFillByte.
			if( inputFileFormat == FileFormat.Hex )
			{
				hexFileReader.Read( inputFileFile, dataBuffer );
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				s19FileReader.Read( inputFileFile, dataBuffer );
			}
			
			// ??? ?? ???
			
			for(int i=0; i<changeDataAddressList.Count; i++)
			{
				// Patches override the loaded file. For example, address 0x100 with "12,AB" sets
				// 0x100 to 0x12 and 0x101 to 0xAB. A token that is not a one-byte hex value makes
				// Byte.Parse throw.
				address = (UInt64)changeDataAddressList[i];
				data = (string)changeDataDataList[i];
				
				tokens = data.Split( delimiter, StringSplitOptions.RemoveEmptyEntries );
				
				for(int j=0; j<tokens.Length; j++)
				{
					dataBuffer.SetData( address, Byte.Parse(tokens[j], System.Globalization.NumberStyles.AllowHexSpecifier) );
					address++;
				}
			}
			
			// The calculator and the write-back below both follow this byte order, so a stored
			// checksum matches the file's own layout.
			Endian endian = Endian.Little;
			
			if( inputFileFormat == FileFormat.Hex )
			{
				endian = Endian.Little;
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				endian = Endian.Big;
			}
			
			// ???? ???
			
			checksumCalculator.Init( checksumByte, endian, checksumType );
			
			// Normal starts from zero; Crc32 starts from all ones in the low 32 bits, the usual
			// CRC-32 preset.
			if(checksumType == ChecksumType.Normal)
			{
				checksum = 0;
			}
			else if(checksumType == ChecksumType.Crc32)
			{
				checksum = 0x00000000FFFFFFFF;
			}
			
			// The running value is passed by ref across ranges, so several ranges act as one
			// continuous stream in list order.
			for(int i=0; i<checksumRangeStartList.Count; i++)
			{
				checksumCalculator.CalculateChecksum( dataBuffer, (UInt64)checksumRangeStartList[i], (UInt64)checksumRangeEndList[i], ref checksum );
			}
			
			// Keeps only checksumByte bytes of the sum. For example, a width of 2 turns 0x12345
			// into 0x2345. Other widths leave the value unmasked.
			if(checksumType == ChecksumType.Normal)
			{
				if(checksumByte == 1)
				{
					checksum &= 0x00000000000000FF;
				}
				else if(checksumByte == 2)
				{
					checksum &= 0x000000000000FFFF;
				}
				else if(checksumByte == 4)
				{
					checksum &= 0x00000000FFFFFFFF;
				}
				else if(checksumByte == 8)
				{
					checksum &= 0xFFFFFFFFFFFFFFFF;
				}
			}
			else if(checksumType == ChecksumType.Crc32)
			{
				// Final inversion of the low 32 bits, which completes the standard CRC-32.
				checksum = checksum ^ 0x00000000FFFFFFFF;
			}

			// ???? ???
			
			if( inputFileFormat == FileFormat.Hex )
			{
				// Little-endian store: a checksum of 0x1234 with width 2 at address A puts 0x34 at
				// A and 0x12 at A+1.
				for(int i=0; i<checksumByte; i++)
				{
					dataBuffer.SetData(
					checksumAddress + (UInt64)i,
					(Byte)((checksum >> (i*8) ) & 0x00000000000000FF) );
				}
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				// Big-endian store: i=1 puts 0x12 at A and i=0 puts 0x34 at A+1. The main checksum
				// goes into the buffer before the next three are computed, so any later range that
				// covers its address includes it.
				for(int i=checksumByte-1; i>=0; i--)
				{
					dataBuffer.SetData(
					checksumAddress+((UInt64)checksumByte-(UInt64)i-1),
					(Byte)((checksum >> (i*8) ) & 0x00000000000000FF) );
				}
			}
			
			//------------------------------------------------------------------
			// ROM TEST Checksum Calculation
			
			endian = Endian.Little;
			
			// Same byte-order choice as for the main checksum, recomputed for this section.
			if( inputFileFormat == FileFormat.Hex )
			{
				endian = Endian.Little;
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				endian = Endian.Big;
			}
			
			// ???? ???
			
			checksumCalculator.Init( romTestChecksumByte, endian, romTestChecksumType );
			
			// The ROM TEST checksum is only computed here; WriteBinaryFile stores it, so C1 and
			// CVN ranges below see the old bytes at its address.
			if(romTestChecksumType == ChecksumType.Normal)
			{
				romTestChecksum = 0;
			}
			else if(romTestChecksumType == ChecksumType.Crc32)
			{
				romTestChecksum = 0x00000000FFFFFFFF;
			}
			
			// Uses the shared calculator, reset by the Init call above with this section's width
			// and type.
			for(int i=0; i<romTestChecksumRangeStartList.Count; i++)
			{
				checksumCalculator.CalculateChecksum( dataBuffer, (UInt64)romTestChecksumRangeStartList[i], (UInt64)romTestChecksumRangeEndList[i], ref romTestChecksum );
			}
			
			if(romTestChecksumType == ChecksumType.Normal)
			{
				if(romTestChecksumByte == 1)
				{
					romTestChecksum &= 0x00000000000000FF;
				}
				else if(romTestChecksumByte == 2)
				{
					romTestChecksum &= 0x000000000000FFFF;
				}
				else if(romTestChecksumByte == 4)
				{
					romTestChecksum &= 0x00000000FFFFFFFF;
				}
				else if(romTestChecksumByte == 8)
				{
					romTestChecksum &= 0xFFFFFFFFFFFFFFFF;
				}
			}
			else if(romTestChecksumType == ChecksumType.Crc32)
			{
				romTestChecksum = romTestChecksum ^ 0x00000000FFFFFFFF;
			}
			
			
			
			//------------------------------------------------------------
			// ROM TEST C1 Checksum Calculation
			
			endian = Endian.Little;
			
			if( inputFileFormat == FileFormat.Hex )
			{
				endian = Endian.Little;
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				endian = Endian.Big;
			}
			
			// ???? ???
			
			checksumCalculator.Init( romTestC1ChecksumByte, endian, romTestC1ChecksumType );
			
			// ROM TEST C1 follows the same seed, accumulate, finish pattern, reading the buffer
			// with only the main checksum stored.
			if(romTestC1ChecksumType == ChecksumType.Normal)
			{
				romTestC1Checksum = 0;
			}
			else if(romTestC1ChecksumType == ChecksumType.Crc32)
			{
				romTestC1Checksum = 0x00000000FFFFFFFF;
			}
			
			for(int i=0; i<romTestC1ChecksumRangeStartList.Count; i++)
			{
				checksumCalculator.CalculateChecksum( dataBuffer, (UInt64)romTestC1ChecksumRangeStartList[i], (UInt64)romTestC1ChecksumRangeEndList[i], ref romTestC1Checksum );
			}
			
			if(romTestC1ChecksumType == ChecksumType.Normal)
			{
				if(romTestC1ChecksumByte == 1)
				{
					romTestC1Checksum &= 0x00000000000000FF;
				}
				else if(romTestC1ChecksumByte == 2)
				{
					romTestC1Checksum &= 0x000000000000FFFF;
				}
				else if(romTestC1ChecksumByte == 4)
				{
					romTestC1Checksum &= 0x00000000FFFFFFFF;
				}
				else if(romTestC1ChecksumByte == 8)
				{
					romTestC1Checksum &= 0xFFFFFFFFFFFFFFFF;
				}
			}
			else if(romTestC1ChecksumType == ChecksumType.Crc32)
			{
				romTestC1Checksum = romTestC1Checksum ^ 0x00000000FFFFFFFF;
			}

			
			//------------------------------------------------------------
			// CVN Checksum Calculation
			
			endian = Endian.Little;
			
			if( inputFileFormat == FileFormat.Hex )
			{
				endian = Endian.Little;
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				endian = Endian.Big;
			}
			
			// ???? ???
			checksumCalculator.Init( cvnChecksumByte, endian, cvnChecksumType );
			
			// CVN follows the same pattern as the sections before it.
			if(cvnChecksumType == ChecksumType.Normal)
			{
				cvnChecksum = 0;
			}
			else if(cvnChecksumType == ChecksumType.Crc32)
			{
				cvnChecksum = 0x00000000FFFFFFFF;
			}
			
			for(int i=0; i<cvnChecksumRangeStartList.Count; i++)
			{
				checksumCalculator.CalculateChecksum( dataBuffer, (UInt64)cvnChecksumRangeStartList[i], (UInt64)cvnChecksumRangeEndList[i], ref cvnChecksum );
			}
			
			if(cvnChecksumType == ChecksumType.Normal)
			{
				if(cvnChecksumByte == 1)
				{
					cvnChecksum &= 0x00000000000000FF;
				}
				else if(cvnChecksumByte == 2)
				{
					cvnChecksum &= 0x000000000000FFFF;
				}
				else if(cvnChecksumByte == 4)
				{
					cvnChecksum &= 0x00000000FFFFFFFF;
				}
				else if(cvnChecksumByte == 8)
				{
					cvnChecksum &= 0xFFFFFFFFFFFFFFFF;
				}
			}
			else if(cvnChecksumType == ChecksumType.Crc32)
			{
				cvnChecksum = cvnChecksum ^ 0x00000000FFFFFFFF;
			}


			// Always returns 0; failures show up as exceptions from the readers or parsers.
			return 0;
		}
		
		// ???? ??? ????
		public UInt64 GetChecksum()
		{
			// Meaningful only after CalculateChecksum; before that it is 0.
			return checksum;
		}
		
		public UInt64 GetRomTestChecksum()
		{
			return romTestChecksum;
		}
		
		public UInt64 GetRomTestC1Checksum()
		{
			return romTestC1Checksum;
		}
		
		public UInt64 GetCvnChecksum()
		{
			return cvnChecksum;
		}
		
		// ???? ?? ????
		public int WriteBinaryFile()
		{
			// Stores the ROM TEST, ROM TEST C1 and CVN checksums using the input format's byte
			// order, as the main checksum was stored. CalculateChecksum must have run, because it
			// builds the buffer.
			if( inputFileFormat == FileFormat.Hex )
			{
				for(int i=0; i<romTestChecksumByte; i++)
				{
					dataBuffer.SetData(
					romTestChecksumAddress + (UInt64)i,
					(Byte)((romTestChecksum >> (i*8) ) & 0x00000000000000FF) );
				}
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				for(int i=romTestChecksumByte-1; i>=0; i--)
				{
					dataBuffer.SetData(
					romTestChecksumAddress+((UInt64)romTestChecksumByte-(UInt64)i-1),
					(Byte)((romTestChecksum >> (i*8) ) & 0x00000000000000FF) );
				}
			}
			
			// Later writes win, so if two checksum addresses overlap, the later one's bytes
			// remain.
			if( inputFileFormat == FileFormat.Hex )
			{
				for(int i=0; i<romTestC1ChecksumByte; i++)
				{
					dataBuffer.SetData(
					romTestC1ChecksumAddress + (UInt64)i,
					(Byte)((romTestC1Checksum >> (i*8) ) & 0x00000000000000FF) );
				}
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				for(int i=romTestC1ChecksumByte-1; i>=0; i--)
				{
					dataBuffer.SetData(
					romTestC1ChecksumAddress+((UInt64)romTestC1ChecksumByte-(UInt64)i-1),
					(Byte)((romTestC1Checksum >> (i*8) ) & 0x00000000000000FF) );
				}
			}
			
			if( inputFileFormat == FileFormat.Hex )
			{
				for(int i=0; i<cvnChecksumByte; i++)
				{
					dataBuffer.SetData(
					cvnChecksumAddress + (UInt64)i,
					(Byte)((cvnChecksum >> (i*8) ) & 0x00000000000000FF) );
				}
			}
			else if( inputFileFormat == FileFormat.S19 )
			{
				for(int i=cvnChecksumByte-1; i>=0; i--)
				{
					dataBuffer.SetData(
					cvnChecksumAddress+((UInt64)cvnChecksumByte-(UInt64)i-1),
					(Byte)((cvnChecksum >> (i*8) ) & 0x00000000000000FF) );
				}
			}
			
			
			
			if(outputFileFormat == FileFormat.Hex)
			{
				// Hex output uses 32 data bytes per record.
				hexFileWriter.Write( outputFileFile, dataBuffer, 32 );
			}
			else if(outputFileFormat == FileFormat.S19)
			{
				// S19 output uses 4-byte addresses, which gives S3 records, and 32 data bytes per
				// record.
				s19FileWriter.Write( outputFileFile, dataBuffer, 4, 32);
			}
			
			return 0;
		}
		
		// ??? ?? ?? ????
		public void Test()
		{
			// Runs the read and calculate sequence on a fixed path and prints the main checksum in
			// hex, padded to at least eight digits.
			ReadXmlFile("D:\\ChecksumMate.xml");		// 1. XML ??? ????.
			
			CalculateChecksum();						// 2. ??? ?????.
			
			Console.WriteLine(GetChecksum().ToString("X8"));	// 3. ??? ????.
		}
	}
}
