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
                string ss = line.Substring(0, 2);
                int addr_letter;

                if (ss == "S0")
                    continue;
                else if (ss == "S1")
                    addr_letter = 2;
                else if (ss == "S2")
                    addr_letter = 3;
                else if (ss == "S3")
                    addr_letter = 4;
                else if (ss == "S5" || ss == "S7" || ss == "S8" || ss == "S9")
                    continue;
                else
                    continue;

                string str_length = line.Substring(2, 2);
                int count = int.Parse(str_length, System.Globalization.NumberStyles.AllowHexSpecifier);
                string str_startaddr = line.Substring(4, addr_letter * 2);
                int length = count - addr_letter - 1;
                string data = line.Substring((4 + addr_letter * 2), length * 2);

                uint startaddr = uint.Parse(str_startaddr, System.Globalization.NumberStyles.AllowHexSpecifier);

                for (int i = 0; i < length; i++)
                {
                    uint addr = (uint)(startaddr + i);

                    int value = int.Parse(data.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                    dataBuffer.SetData(addr, (byte)value);
                }
            }

            s19File.Close();
        }

        public void Read(string file, ArrayList dataBufferList)
        {
            StreamReader s19File = new StreamReader(file, System.Text.Encoding.UTF8);
            string line;

            while ((line = s19File.ReadLine()) != null)
            {
                string ss = line.Substring(0, 2);
                int addr_letter;

                if (ss == "S0")
                    continue;
                else if (ss == "S1")
                    addr_letter = 2;
                else if (ss == "S2")
                    addr_letter = 3;
                else if (ss == "S3")
                    addr_letter = 4;
                else if (ss == "S5" || ss == "S7" || ss == "S8" || ss == "S9")
                    continue;
                else
                    continue;

                string str_length = line.Substring(2, 2);
                int count = int.Parse(str_length, System.Globalization.NumberStyles.AllowHexSpecifier);
                string str_startaddr = line.Substring(4, addr_letter * 2);
                int length = count - addr_letter - 1;
                string data = line.Substring((4 + addr_letter * 2), length * 2);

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
