/*
 * Writes a DataBuffer as Motorola S-record text. It walks the packed array range by range and
 * emits data records of up to recordByteCount bytes that never cross a range end. Each record's
 * type and address width come from addrByte.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

namespace ChecksumMateNamespace
{
	// Hex ????? S19 ??? ?????
	
	class S19FileWriter
	{
		// ????
		
		
		// ???
		
		// Hex ????? Hex ??? ?????
		public void Write(String file, DataBuffer dataBuffer, byte addrByte, byte recordByteCount)
		{
			// HEX ? ??? ????.
			StreamWriter streamWriter = new StreamWriter(file, false, Encoding.ASCII);
			
			ArrayList startAddrList = dataBuffer.GetStartAddr();	// ?? ??? ? ????
			ArrayList endAddrList = dataBuffer.GetEndAddr();		// ?? ??? ? ????
			ArrayList sizeList = dataBuffer.GetSize();				// ??? ? ????
			
			UInt64 totalSize = 0;	// ??? ??? ????
			int index = 0;
			UInt64 address = (UInt64)startAddrList[index];		// ?? ?? ????
			Byte sum;				// ???? ???? ???? ????
			
			// ?? ?? ??? ?? ?? ??? ?????.
			for(int i=0; i<startAddrList.Count; i++)
			{
				totalSize += (UInt64)sizeList[i];
			}
			
			string hexString = "";
			UInt64 offset = 0;

			while(offset < totalSize)
			{
				// Limits a record to the bytes left in the current range, in the same way as the
				// Hex writer.
				byte byteCount = (byte)Math.Min(recordByteCount, (UInt64)endAddrList[index] + 1 - address);
				// addrByte 2, 3 and 4 produce S1, S2 and S3 with 4, 6 and 8 address digits. The
				// count field is data plus address plus the checksum byte.
				if(addrByte == 2)
				{
					hexString = "S" + (addrByte-1).ToString() + (byteCount+addrByte+1).ToString("X2") + address.ToString("X4");
				}
				else if(addrByte == 3)
				{
					hexString = "S" + (addrByte-1).ToString() + (byteCount+addrByte+1).ToString("X2") + address.ToString("X6");
				}
				else if(addrByte == 4)
				{
					hexString = "S" + (addrByte-1).ToString() + (byteCount+addrByte+1).ToString("X2") + address.ToString("X8");
				}
				
				
				// The checksum starts from the count byte, then adds each address byte for
				// addrByte bytes from the low byte up, then the data.
				sum = (byte)(byteCount + addrByte + 1);
				
				for(byte i=0; i<addrByte; i++)
				{
					sum += (byte)((address >> (i*8)) & 0x00000000000000FF);
				}

				byte temp;
				for(byte i=0; i<byteCount; i++)
				{
					temp = dataBuffer.GetData((offset + i));
					hexString += temp.ToString("X2");
					sum = (byte)(sum + temp);
				}
				// Ones' complement of the low byte of the sum; for example, a sum of 0x3C gives
				// 0xC3.
				sum = (byte)((0xFF-sum));
				hexString += sum.ToString("X2");
				
				streamWriter.WriteLine(hexString);
				offset += byteCount;
				address += byteCount;

				// When the current range is used up, the writer jumps to the next range's start
				// address; after the last range it stops, and this writer emits no other record
				// types.
				if(address == ((UInt64)endAddrList[index]+1))
				{
					index++;
					
					if(index >= startAddrList.Count)
					{
						break;
					}
					
					address = (UInt64)startAddrList[index];
				}
			}
			
			// ??? ????.
			streamWriter.Close();
		}
		
		// Hex ????? Hex ??? ????? ???? ???
		public void Test()
		{
		}
	}
}
