/*
 * Loads Motorola S-record text into byte buffers by splitting each S1, S2 or S3 line into its
 * count, address and data fields and storing every data byte at its own address through
 * DataBuffer.SetData. Header, termination and unknown records are skipped. Both Read overloads
 * share the same parsing; the second copies each byte into every buffer in a list.
 */
using System.Collections;
using System.IO;

namespace ChecksumMateNamespace
{
    internal class S19FileReader
    {
        public void Read(string file, DataBuffer dataBuffer)
        {
            StreamReader s19File = new StreamReader(file, System.Text.Encoding.UTF8);
            string line;

            while ((line = s19File.ReadLine()) != null)
            {
                // An empty or one-character line makes Substring throw, so the file must not
                // contain blank lines.
                string header = line.Substring(0, 2);
                int addrByte;

                // The digit after S sets the address width: 2, 3 or 4 bytes for S1, S2 and S3.
                // Every other record falls through to continue.
                if (header == "S0")
                    continue;
                else if (header == "S1")
                    addrByte = 2;
                else if (header == "S2")
                    addrByte = 3;
                else if (header == "S3")
                    addrByte = 4;
                else if (header == "S5" || header == "S7" || header == "S8" || header == "S9")
                    continue;
                else
                    continue;

                string str_length = line.Substring(2, 2);
                int count = int.Parse(str_length, System.Globalization.NumberStyles.AllowHexSpecifier);
                string str_startaddr = line.Substring(4, addrByte * 2);
                // The count field covers the address bytes, the data bytes and the trailing record
                // checksum byte, which is never read. Example: an S1 line with count 0x13 (19)
                // gives 19 - 2 - 1 = 16 data bytes, read from character 8 onward.
                int length = count - addrByte - 1;
                string data = line.Substring((4 + addrByte * 2), length * 2);

                uint startaddr = uint.Parse(str_startaddr, System.Globalization.NumberStyles.AllowHexSpecifier);

                for (int i = 0; i < length; i++)
                {
                    // Bytes land at consecutive addresses, so a record starting at 0x1000 fills
                    // 0x1000 upward.
                    uint addr = (uint)(startaddr + i);

                    int value = int.Parse(data.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                    dataBuffer.SetData(addr, (byte)value);
                }
            }

            s19File.Close();
        }

        /// <summary>
        /// Uses the same parsing as the overload above, but writes each decoded byte to every
        /// DataBuffer in the list, so they all receive identical contents. An item that is not a
        /// DataBuffer makes the cast throw.
        /// </summary>
        public void Read(string file, ArrayList dataBufferList)
        {
            StreamReader s19File = new StreamReader(file, System.Text.Encoding.UTF8);
            string line;

            while ((line = s19File.ReadLine()) != null)
            {
                string header = line.Substring(0, 2);
                int addrByte;

                if (header == "S0")
                    continue;
                else if (header == "S1")
                    addrByte = 2;
                else if (header == "S2")
                    addrByte = 3;
                else if (header == "S3")
                    addrByte = 4;
                else if (header == "S5" || header == "S7" || header == "S8" || header == "S9")
                    continue;
                else
                    continue;

                string str_length = line.Substring(2, 2);
                int count = int.Parse(str_length, System.Globalization.NumberStyles.AllowHexSpecifier);
                string str_startaddr = line.Substring(4, addrByte * 2);
                int length = count - addrByte - 1;
                string data = line.Substring((4 + addrByte * 2), length * 2);

                uint startaddr = uint.Parse(str_startaddr, System.Globalization.NumberStyles.AllowHexSpecifier);

                for (int i = 0; i < length; i++)
                {
                    uint addr = (uint)(startaddr + i);

                    int value = int.Parse(data.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                    for (int j = 0; j < dataBufferList.Count; j++)
                    {
                        ((DataBuffer)dataBufferList[j]).SetData(addr, (byte)value);
                    }
                }
            }

            s19File.Close();
        }
    }
}
