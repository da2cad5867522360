/*
 * Writes a DataBuffer as Intel HEX text. It walks the packed array with an offset while tracking
 * the device address in the current range. It emits data records of up to recordByteCount bytes,
 * never crossing a range end, and inserts an extended linear address record when the upper 16
 * address bits change.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

namespace ChecksumMateNamespace
{
	// Hex ????? Hex ??? ?????
	
	class HexFileWriter
	{
		// ????
		
		
		// ???
		
		// Hex ????? Hex ??? ?????
		public void Write( String file, DataBuffer dataBuffer, byte recordByteCount )
		{
			// HEX ? ??? ????.
			StreamWriter streamWriter = new StreamWriter(file, false, Encoding.ASCII);
			
			ArrayList startAddrList = dataBuffer.GetStartAddr();	// ?? ??? ? ????
			ArrayList endAddrList = dataBuffer.GetEndAddr();		// ?? ??? ? ????
			ArrayList sizeList = dataBuffer.GetSize();				// ??? ? ????
			
			UInt64 totalSize = 0;	// ??? ??? ????
			
			int index = 0;
			// Writing starts at the first range; an empty range list makes this index throw.
			UInt64 address = (UInt64)startAddrList[index];		// ?? ?? ????
			Byte sum;		// ???? ???? ???? ????
			
			for(int i=0; i<startAddrList.Count; i++)
			{
				totalSize += (UInt64)sizeList[i];
			}
			
			string hexString = "";
			UInt64 check = 0;
			UInt64 offset = 0;
			while(offset < totalSize)
			{
				UInt64 temp;
				
				// 64K ?? ?? ????
				if(address / 0x10000 != check)
				{
					// check starts at 0, so no type 04 record is written below 64K. The checksum
					// covers length 2 plus type 4 (0x06) and the two address bytes; for check 1
					// the sum is 0x07 and the checksum is 0xF9. This pass does not advance offset,
					// so the next pass writes the data.
					check = address / 0x10000;
					
					hexString = ":02000004" + check.ToString("X4");
					
					sum = 0x06;
					sum += (byte)((check & 0x0000FF00) >> 8);
					sum += (byte)(check & 0x000000FF);
					sum = (byte)(0xFF - sum + 1);
					hexString += sum.ToString("X2");
				}
				else
				{
					// A record stops at the range end. For example, 40 bytes left with 32 per
					// record gives 32, then 8.
					byte byteCount = (byte)Math.Min(recordByteCount, (UInt64)endAddrList[index] + 1 - address);
					hexString = ":" + byteCount.ToString("X2") + (address & 0x0000FFFF).ToString("X4") + "00";
					
					sum = 0x00;
					sum += byteCount;
					sum += (byte)((address & 0x0000FF00) >> 8);
					sum += (byte)(address & 0x000000FF);
					
					for(byte i=0; i<byteCount; i++)
					{
						temp = dataBuffer.GetData((offset + i));
						hexString += temp.ToString("X2");
						sum += (byte)(temp & 0x00000000000000FF);
					}
					sum = (byte)(0xFF - sum + 1);
					hexString += sum.ToString("X2");
					
					offset += byteCount;
					address += byteCount;
					
					// At a range end, the writer moves to the next range's start address. After
					// the last range it writes the final record itself and leaves the loop, so
					// that record still gets written.
					if(address == ((UInt64)endAddrList[index] + 1))
					{
						index++;
						
						if(index >= startAddrList.Count)
						{
							streamWriter.WriteLine(hexString);
							break;
						}
						
						address = (UInt64)startAddrList[index];
					}
				}
				
				streamWriter.WriteLine(hexString);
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
