/*
 * Keeps a flat byte array that holds only the configured address ranges, packed one after another
 * in list order and first filled with a fill byte. SetData and the ranged GetData translate a
 * device address into an offset in that array. The single-argument GetData and the list getters
 * expose the packed layout, which the file writers walk range by range.
 */
using System;
using System.Collections;

namespace ChecksumMateNamespace
{
	// Hex ?? ?? ?????.
	
	class DataBuffer
	{
		// ????
		
		
		// ???
		private byte[] data;
		/// <summary>
		/// These lists are the caller's own objects after Init, not copies.
		/// </summary>
		ArrayList startAddrList = new ArrayList();
		ArrayList endAddrList = new ArrayList();
		/// <summary>
		/// Byte count of each range, used to find where each range starts in the packed array.
		/// </summary>
		ArrayList sizeList = new ArrayList();
		private UInt64 totalSize;
		private byte fillByte;
		
		// ??? ?? ?? ???? ????.
		// ???, ?? ??, ???? ???? ???.
		public void Init( ArrayList startAddrList, ArrayList endAddrList, byte fillByte )
		{
			this.startAddrList = startAddrList;
			this.endAddrList = endAddrList;
			this.fillByte = fillByte;
			
			totalSize = 0;
			for(int i=0; i<this.startAddrList.Count; i++)
			{
				// Ranges are inclusive: 0x1000 to 0x10FF gives 0x100 bytes.
				sizeList.Add( (UInt64)this.endAddrList[i] - (UInt64)this.startAddrList[i] + 1 );
				
				totalSize += (UInt64)this.endAddrList[i] - (UInt64)this.startAddrList[i] + 1;
			}
			
			data = new byte[totalSize];
			
			for(UInt64 i=0; i<totalSize; i++)
			{
				data[i] = fillByte;
			}
		}
		
		// Hex ?? ? ?????.
		public void SetData( UInt64 dataAddr, byte value )
		{
			// Sums the sizes of earlier ranges to find this range's packed offset. An address
			// outside every range is silently dropped, and an address inside two ranges is written
			// to both.
			UInt64 add = 0;
			for(int i=0; i<startAddrList.Count; i++)
			{
				if(i > 0)
				{
					add += (UInt64)sizeList[i-1];
				}
				
				if( ((UInt64)startAddrList[i] <= dataAddr) && (dataAddr <= (UInt64)endAddrList[i]) )
				{
					data[add + (dataAddr - (UInt64)startAddrList[i])] = value;
				}
			}
		}
		
		// Hex ?? ? ????.
		public UInt64 GetData( UInt64 dataAddr, UInt64 size, byte[] data )
		{
			// Copies up to size bytes from the first range that contains dataAddr. It returns how
			// many were copied, stopping short at the range end, and returns 0 if no range
			// contains the start.
			UInt64 address;
			UInt64 add = 0;
			
			for(int i=0; i<startAddrList.Count; i++)
			{
				if(i > 0)
				{
					add += (UInt64)sizeList[i-1];
				}
				
				if( (dataAddr < (UInt64)startAddrList[i]) || ((UInt64)endAddrList[i] < dataAddr) )
				{
					continue;
				}
				
				for(UInt64 j=0; j<size; j++)
				{
					address = dataAddr + j;
					
					if( ((UInt64)startAddrList[i] <= address) && (address <= (UInt64)endAddrList[i]) )
					{
						data[j] = this.data[add + (address - (UInt64)startAddrList[i])];
					}
					else
					{
						return j;
					}
				}
				
				return size;
			}
			
			return 0;
		}
		
		// ??? ? ????
		public byte GetData(  UInt64 index )
		{
			// The index is a packed offset, not a device address.
			return data[index];
		}
		
		// ?? ??? ? ????
		public ArrayList GetStartAddr()
		{
			return startAddrList;
		}
		
		// ?? ??? ? ????
		public ArrayList GetEndAddr()
		{
			return endAddrList;
		}
		
		// ??? ? ????
		public ArrayList GetSize()
		{
			return sizeList;
		}
		
		// ??? ?? ?? ????
		public void Test()
		{
		}
		
		// ??? ?? ? ?????. (??)
		public void Print()
		{
		}
	}
}
