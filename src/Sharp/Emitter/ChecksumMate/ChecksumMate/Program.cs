/*
 * Console entry point that runs one pass driven by the XML file named in the first argument: read
 * the settings, compute the checksums, print four results, then write the output file when
 * enabled. Each step returns 0 on success; any other value prints a failure message and ends Main
 * before the later steps run.
 */
using System;

namespace ChecksumMateNamespace
{
	class Program
	{
		static void Main(string[] args)
		{
			int result;
			
			
			Console.WriteLine("****************************************");
			Console.WriteLine("*         ChecksumMate V3.0.0 48V      *");
			Console.WriteLine("*--------------------------------------*");
			Console.WriteLine("*            Cyvodor 2018               *");
			Console.WriteLine("****************************************");
			
			if(0 < args.Length)
			{
				ChecksumMate checksumMate = new ChecksumMate();
				
				// 1. XML ??? ????.
				result = checksumMate.ReadXmlFile(args[0]);
				
				if(result == 0)
				{
					Console.WriteLine("Read XML data success");
				}
				else
				{
					Console.WriteLine("Read XML read fail");
					return;
				}
				
				// XML ???? ??, ???, ?? ?? ???? ?? ??? ?????.
				result = checksumMate.CalculateChecksum();
				
				if(result == 0)
				{
					// "X" prints uppercase hex without leading zeros, e.g. 255 prints as FF; the
					// four lines give the main, RomTest0, RomTest1 and CVN values in that order.
					Console.WriteLine("Calculate checksum success : Checksum = 0x{0}", checksumMate.GetChecksum().ToString("X"));
					Console.WriteLine("Calculate checksum success : Checksum = 0x{0}", checksumMate.GetRomTestChecksum().ToString("X"));
					Console.WriteLine("Calculate checksum success : Checksum = 0x{0}", checksumMate.GetRomTestC1Checksum().ToString("X"));
					Console.WriteLine("Calculate checksum success : Checksum = 0x{0}", checksumMate.GetCvnChecksum().ToString("X"));
				}
				else
				{
					Console.WriteLine("Calculate checksum fail");
					return;
				}
				
				// Only the createfile flag from the Checksum element decides whether the file is
				// written; the flags from the other three checksum elements are not consulted
				// here.
				if(checksumMate.checksumCreateFile == true)
				{
					// ????? ???? ?? ?? ???.
					result = checksumMate.WriteBinaryFile();
					if(result == 0)
					{
						Console.WriteLine("Write binary file success");
					}
					else
					{
						Console.WriteLine("Write binary file fail");
						return;
					}
				}
				
				
			}
			else
			{
				for(int i=0; i<args.Length; i++)
				{
					Console.WriteLine(args[i]);
				}
				
				Console.WriteLine("[Error] This program must have 1 argument");
				Console.WriteLine("Example: ChecksumMate.exe D:\\ChecksumMate.xml");			// ???? ?????? ????.
			}
		}
	}
}
