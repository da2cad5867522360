/*
 * Computes an additive sum or a CRC over a byte range held in a DataBuffer. Init stores the word
 * width, byte order and checksum type, and must run before CalculateChecksum, which dispatches to
 * the additive or the CRC routine. Both routines turn the requested address range into a flat
 * index into the buffer: they find the segment holding the start address and add the sizes of the
 * segments before it. Results accumulate into the caller's ref checksum, so the caller picks the
 * starting value and can chain several ranges.
 */
using System.Collections;

namespace ChecksumMateNamespace
{
    internal class ChecksumCalculator
    {
        /// <summary>
        /// Word width in bytes for the additive sum; only 1, 2, 4 and 8 are handled.
        /// </summary>
        private byte dataByte;
        private Endian endian;
        private ChecksumType checksumType;

        public void Init(byte dataByte, Endian endian, ChecksumType checksumType)
        {
            this.dataByte = dataByte;
            this.endian = endian;
            this.checksumType = checksumType;
        }

        /// <summary>
        /// Adds to checksum rather than replacing it. Only ChecksumType.Normal takes the additive
        /// path; any other type goes through the CRC routine byte by byte.
        /// </summary>
        public void CalculateChecksum(DataBuffer dataBuffer, ulong startAddr, ulong endAddr, ref ulong checksum)
        {
            if (checksumType == ChecksumType.Normal)
                CalculateNormalChecksum(dataBuffer, startAddr, endAddr, ref checksum);
            else
                CalculateCrc32Checksum(dataBuffer, startAddr, endAddr, ref checksum);
        }

        private void CalculateNormalChecksum(DataBuffer dataBuffer, ulong startAddr, ulong endAddr, ref ulong checksum)
        {
            uint lowIndex = 0;
            uint highIndex = 0;
            uint byte3Index = 0;
            uint byte2Index = 0;
            uint byte1Index = 0;
            uint byte0Index = 0;
            uint byte7Index2 = 0;
            uint byte6Index2 = 0;
            uint byte5Index2 = 0;
            uint byte4Index2 = 0;
            uint byte3Index2 = 0;
            uint byte2Index2 = 0;
            uint byte1Index2 = 0;
            uint byte0Index2 = 0;

            // These index variables give each byte's offset inside a word, so one assembly formula
            // serves both byte orders. For Big the most significant byte comes first; for Little
            // it comes last.
            if (endian == Endian.Big)
            {
                highIndex = 0;
                lowIndex = 1;

                byte3Index = 0;
                byte2Index = 1;
                byte1Index = 2;
                byte0Index = 3;

                byte7Index2 = 0;
                byte6Index2 = 1;
                byte5Index2 = 2;
                byte4Index2 = 3;
                byte3Index2 = 4;
                byte2Index2 = 5;
                byte1Index2 = 6;
                byte0Index2 = 7;
            }
            else if (endian == Endian.Little)
            {
                highIndex = 1;
                lowIndex = 0;

                byte3Index = 3;
                byte2Index = 2;
                byte1Index = 1;
                byte0Index = 0;

                byte7Index2 = 7;
                byte6Index2 = 6;
                byte5Index2 = 5;
                byte4Index2 = 4;
                byte3Index2 = 3;
                byte2Index2 = 2;
                byte1Index2 = 1;
                byte0Index2 = 0;
            }

            ArrayList startAddrList = dataBuffer.GetStartAddr();
            ArrayList endAddrList = dataBuffer.GetEndAddr();
            ArrayList sizeList = dataBuffer.GetSize();

            int index = 0;
            // Picks the last segment whose start and end enclose startAddr; if none does, index
            // stays 0. endAddr is assumed to lie in the same segment, because both addresses are
            // offset from that segment's start.
            for (int i = 0; i < startAddrList.Count; i++)
            {
                if (startAddr >= (ulong)startAddrList[i] && startAddr <= (ulong)endAddrList[i])
                {
                    index = i;
                }
            }

            ulong data = 0, tempStartAddr, tempEndAddr, laddr = 0;

            // Both branches give the same result when index is 0, because laddr is then zero.
            // Example: with segments of size 0x100 at 0x1000 and 0x400 at 0x8000, startAddr 0x8010
            // selects index 1, so laddr is 0x100 and the flat start is 0x110.
            if (index == 0)
            {
                tempStartAddr = startAddr - (ulong)startAddrList[index];
                tempEndAddr = endAddr - (ulong)startAddrList[index];
            }
            else
            {
                for (int i = 0; i < index; i++)
                {
                    laddr += (ulong)sizeList[i];
                }

                tempStartAddr = laddr + startAddr - (ulong)startAddrList[index];
                tempEndAddr = laddr + endAddr - (ulong)startAddrList[index];
            }

            // endAddr is inclusive and the loop advances by the word width. A range whose length
            // is not a multiple of that width therefore reads one partial word past endAddr.
            for (ulong i = tempStartAddr; i <= tempEndAddr; )
            {
                if (dataByte == 1)
                {
                    data = dataBuffer.GetData(i);
                    // The ulong sum wraps silently on overflow in the default unchecked context.
                    checksum += data;
                    i++;
                }
                else if (dataByte == 2)
                {
                    // Big-endian bytes 0x12 0x34 give 0x1234 (4660); little-endian gives 0x3412
                    // (13330).
                    data = (ulong)dataBuffer.GetData(i + highIndex) * 256 + dataBuffer.GetData(i + lowIndex);
                    checksum += data;
                    i += 2;
                }
                else if (dataByte == 4)
                {
                    data = (ulong)dataBuffer.GetData(i + byte3Index) * 256 * 256 * 256 + (ulong)dataBuffer.GetData(i + byte2Index) * 256 * 256 +
                           (ulong)dataBuffer.GetData(i + byte1Index) * 256 + (ulong)dataBuffer.GetData(i + byte0Index);
                    checksum += data;
                    i += 4;
                }
                else if (dataByte == 8)
                {
                    // Each multiply by 256 shifts a byte up one place, so the byte at byte7Index2
                    // becomes the top byte of the 64-bit value.
                    data = (ulong)dataBuffer.GetData(i + byte7Index2) * 256 * 256 * 256 * 256 * 256 * 256 * 256 +
                           (ulong)dataBuffer.GetData(i + byte6Index2) * 256 * 256 * 256 * 256 * 256 * 256 +
                           (ulong)dataBuffer.GetData(i + byte5Index2) * 256 * 256 * 256 * 256 * 256 +
                           (ulong)dataBuffer.GetData(i + byte4Index2) * 256 * 256 * 256 * 256 +
                           (ulong)dataBuffer.GetData(i + byte3Index2) * 256 * 256 * 256 +
                           (ulong)dataBuffer.GetData(i + byte2Index2) * 256 * 256 +
                           (ulong)dataBuffer.GetData(i + byte1Index2) * 256 + dataBuffer.GetData(i + byte0Index2);
                    checksum += data;
                    i += 8;
                }
            }
        }

        /// <summary>
        /// Uses the table-driven, reflected form of CRC-32: each byte is XORed into the low byte of
        /// the running value to pick a table entry, which is then XORed with the value shifted
        /// right by 8. No initial inversion or final XOR happens here, so the caller's starting
        /// checksum and any later processing decide the final value.
        /// </summary>
        private void CalculateCrc32Checksum(DataBuffer dataBuffer, ulong startAddr, ulong endAddr, ref ulong checksum)
        {
            ArrayList startAddrList = dataBuffer.GetStartAddr();
            ArrayList endAddrList = dataBuffer.GetEndAddr();
            ArrayList sizeList = dataBuffer.GetSize();

            int index = 0;
            for (int i = 0; i < startAddrList.Count; i++)
            {
                if (startAddr >= (ulong)startAddrList[i] && startAddr <= (ulong)endAddrList[i])
                {
                    index = i;
                }
            }

            ulong data = 0, tempStartAddr, tempEndAddr, laddr = 0;

            if (index == 0)
            {
                tempStartAddr = startAddr - (ulong)startAddrList[index];
                tempEndAddr = endAddr - (ulong)startAddrList[index];
            }
            else
            {
                for (int i = 0; i < index; i++)
                {
                    laddr += (ulong)sizeList[i];
                }

                tempStartAddr = laddr + (startAddr - (ulong)startAddrList[index]);
                tempEndAddr = laddr + (endAddr - (ulong)startAddrList[index]);
            }
            ulong cvnValidIndex = 0;
            ulong cvnRomTestNoCalcIndex = 0;
            for (ulong i = tempStartAddr; i <= tempEndAddr; i++)
            {
                // Only in segment 1: bytes at offsets 4 to 39 from the range start are replaced in
                // order by the 36 entries of CVNVALID_TABLE, and offsets 104 to 115 by the 12
                // entries of CVNROMTEST_NOCALC_TABLE. The buffer itself is not changed. The
                // counters are local, so each call starts both tables from their first entry.
                if (index == 1 && (i - tempStartAddr) >= 4 && (i - tempStartAddr) < 40)
                {
                    data = CVNVALID_TABLE[cvnValidIndex];
                    cvnValidIndex++;
                }
                else if ((index == 1) && ((i - tempStartAddr) >= 104) && ((i - tempStartAddr) < 116))
                {
                    data = CVNROMTEST_NOCALC_TABLE[cvnRomTestNoCalcIndex];
                    cvnRomTestNoCalcIndex++;
                }
                else
                {
                    data = dataBuffer.GetData(i);
                }
                // Masking with 0xFF keeps the table index within 0 to 255.
                checksum = (checksum >> 8) ^ CRC32_TABLE[(checksum ^ data) & 0xFF];
            }
        }

        /// <summary>
        /// Lookup table for the CRC step, indexed by the low byte of the running checksum XOR the
        /// data byte.
        /// </summary>
        private ulong[] CRC32_TABLE = new ulong[]{
                    0, 1996959894, 3993919788, 2567524794, 124634137, 1886057615, 3915621685, 2657392035, 249268274, 2044508324, 
                    3772115230, 2547177864, 162941995, 2125561021, 3887607047, 2428444049, 498536548, 1789927666, 4089016648, 2227061214, 
                    450548861, 1843258603, 4107580753, 2211677639, 325883990, 1684777152, 4251122042, 2321926636, 335633487, 1661365465, 4195302755, 2366115317, 
                    997073096, 1281953886, 3579855332, 2724688242, 1006888145, 1258607687, 3524101629, 2768942443, 901097722, 1119000684, 3686517206, 2898065728, 
                    853044451, 1172266101, 3705015759, 2882616665, 651767980, 1373503546, 3369554304, 3218104598, 565507253, 1454621731, 3485111705, 3099436303, 
                    671266974, 1594198024, 3322730930, 2970347812, 795835527, 1483230225, 3244367275, 3060149565, 1994146192, 31158534, 2563907772, 4023717930, 
                    1907459465, 112637215, 2680153253, 3904427059, 2013776290, 251722036, 2517215374, 3775830040, 2137656763, 141376813, 2439277719, 3865271297, 
                    1802195444, 476864866, 2238001368, 4066508878, 1812370925, 453092731, 2181625025, 4111451223, 1706088902, 314042704, 2344532202, 4240017532, 
                    1658658271, 366619977, 2362670323, 4224994405, 1303535960, 984961486, 2747007092, 3569037538, 1256170817, 1037604311, 2765210733, 3554079995, 
                    1131014506, 879679996, 2909243462, 3663771856, 1141124467, 855842277, 2852801631, 3708648649, 1342533948, 654459306, 3188396048, 3373015174, 
                    1466479909, 544179635, 3110523913, 3462522015, 1591671054, 702138776, 2966460450, 3352799412, 1504918807, 783551873, 3082640443, 3233442989, 
                    3988292384, 2596254646, 62317068, 1957810842, 3939845945, 2647816111, 81470997, 1943803523, 3814918930, 2489596804, 225274430, 2053790376, 
                    3826175755, 2466906013, 167816743, 2097651377, 4027552580, 2265490386, 503444072, 1762050814, 4150417245, 2154129355, 426522225, 1852507879, 
                    4275313526, 2312317920, 282753626, 1742555852, 4189708143, 2394877945, 397917763, 1622183637, 3604390888, 2714866558, 953729732, 1340076626, 
                    3518719985, 2797360999, 1068828381, 1219638859, 3624741850, 2936675148, 906185462, 1090812512, 3747672003, 2825379669, 829329135, 1181335161, 
                    3412177804, 3160834842, 628085408, 1382605366, 3423369109, 3138078467, 570562233, 1426400815, 3317316542, 2998733608, 733239954, 1555261956, 
                    3268935591, 3050360625, 752459403, 1541320221, 2607071920, 3965973030, 1969922972, 40735498, 2617837225, 3943577151, 1913087877, 83908371, 
                    2512341634, 3803740692, 2075208622, 213261112, 2463272603, 3855990285, 2094854071, 198958881, 2262029012, 4057260610, 1759359992, 534414190, 
                    2176718541, 4139329115, 1873836001, 414664567, 2282248934, 4279200368, 1711684554, 285281116, 2405801727, 4167216745, 1634467795, 376229701, 
                    2685067896, 3608007406, 1308918612, 956543938, 2808555105, 3495958263, 1231636301, 1047427035, 2932959818, 3654703836, 1088359270, 936918000, 
                    2847714899, 3736837829, 1202900863, 817233897, 3183342108, 3401237130, 1404277552, 615818150, 3134207493, 3453421203, 1423857449, 601450431, 
                    3009837614, 3294710456, 1567103746, 711928724, 3020668471, 3272380065, 1510334235, 755167117};

        /// <summary>
        /// Bytes fed into the CRC in place of buffer bytes. Its 36 entries match offsets 4 to 39
        /// exactly, so changing either the length or the offset range breaks the indexing.
        /// </summary>
        private byte[] CVNVALID_TABLE = new byte[]{
                    0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x20, 0x20,
                    0x20, 0x20, 0x20, 0x20, 0x20,
                    0x20, 0x20, 0x20, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x20, 0x20, 0x20, 0x20,
                    0x20, 0x20, 0x20, 0x20, 0x20,
                    0x20};

        /// <summary>
        /// Twelve substitute bytes for offsets 104 to 115 of segment 1; the count must stay equal
        /// to that range.
        /// </summary>
        private byte[] CVNROMTEST_NOCALC_TABLE = new byte[]{
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00,  
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    }
}
