/*
 * Parses Motorola S-record text and stores each data byte in one DataBuffer or in every buffer of
 * a list. Only S1, S2 and S3 data records are used; any other record is skipped. Each record's
 * address width comes from its type, and its data length comes from the count field minus the
 * address bytes and the one checksum byte.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

namespace ChecksumMateNamespace
{
	// S19 ??? ???? ?? ?????.
	class S19FileReader
	{
		// ????
		
		
		// ???
		
		// 1. S19 ??? ?? ?? ?????.
		public void Read( String file, DataBuffer dataBuffer )
		{
			String str;
			String header;
			String byteCount;
			String address;
			String data;
			String sum;
			UInt64 addr;
			UInt64 temp;
			Int32 addrByte;
			
			StreamReader streamReader = new StreamReader(file, Encoding.UTF8);
			
			while( (str = streamReader.ReadLine()) != null)
			{
				// A line shorter than two characters makes Substring throw.
				header = str.Substring(0,2);
				if( (header != "S1") && (header != "S2") && (header != "S3") )
				{
					continue;
				}
				// S1, S2 and S3 map to 2, 3 and 4 address bytes.
				addrByte = header[1] - '0' + 1;
				byteCount = str.Substring(2,2);
				address = str.Substring(4, addrByte*2);
				// For S1 with count 0x13 (19): 19 - 2 - 1 = 16 data bytes, or 32 hex characters.
				data = str.Substring(4 + addrByte*2, (Int32.Parse(byteCount, System.Globalization.NumberStyles.AllowHexSpecifier)-addrByte-1)*2);
				// The record checksum is read here and used only in the console trace below.
				sum = str.Substring(str.Length-2, 2);
				
				// Prints a trace for every record while reading.
				Console.WriteLine("SLength         - " + str.Length);
                Console.WriteLine("Byte count      - " + byteCount);
                Console.WriteLine("Address         - " + address);
                Console.WriteLine("Data            - " + data);
                Console.WriteLine("Check sum       - " + sum);
				
				// ???? ???? ????? ?? ??? ?????.
				addr = UInt64.Parse(address, System.Globalization.NumberStyles.AllowHexSpecifier);
				
				// Byte i goes to addr+i; bytes outside the buffer's ranges are dropped by SetData.
				for(int i=0; i<(data.Length/2); i++)
				{
					temp = UInt64.Parse(data.Substring(i*2,2), System.Globalization.NumberStyles.AllowHexSpecifier);
					// ???? ???? ??? ?????.
					dataBuffer.SetData(addr+(UInt64)i, (Byte)temp);
				}
			}

			// ??? ?? ?????.
			streamReader.Close();
		}
		
		// 2) S19 ??? ????? ??? ?????.
		public void Read( String file, ArrayList dataBufferList )
		{
			// Same parsing as the single-buffer overload, without the console trace.
			String str;
			String header;
			String byteCount;
			String address;
			String data;
			String sum;
			UInt64 addr;
			UInt64 temp;
			Int32 addrByte;
			
			StreamReader streamReader = new StreamReader(file, Encoding.UTF8);
			
			while( (str = streamReader.ReadLine()) != null)
			{
				header = str.Substring(0,2);
				if( (header != "S1") && (header != "S2") && (header != "S3") )
				{
					continue;
				}
				addrByte = header[1] - '0' + 1;
				byteCount = str.Substring(2,2);
				address = str.Substring(4, addrByte*2);
				data = str.Substring(4 + addrByte*2, (Int32.Parse(byteCount, System.Globalization.NumberStyles.AllowHexSpecifier) - addrByte - 1)*2);
				sum = str.Substring(str.Length-2, 2);
				
				// ???? ???? ?????
				addr = UInt64.Parse(address, System.Globalization.NumberStyles.AllowHexSpecifier);
				
				for(int i=0; i<(data.Length/2); i++)
				{
					temp = UInt64.Parse(data.Substring(i*2,2), System.Globalization.NumberStyles.AllowHexSpecifier);
					// Each byte is written to every buffer in the list, so several buffers with
					// different ranges can share one read.
					for(int j=0; j<dataBufferList.Count; j++)
					{
						// ????? ???? ??? ?????
						((DataBuffer)dataBufferList[j]).SetData(addr+(UInt64)i, (Byte)temp);
					}
				}
			}
			
			streamReader.Close();
		}
		
		// S19 ???? ??? ?????.
		public void Test()
		{
		}
	}
}
