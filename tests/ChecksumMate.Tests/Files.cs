using System.IO;

namespace ChecksumMateNamespace.Tests
{
	// Writes an image and a configuration around it into a new temporary folder.
	static class Files
	{
		// Returns the configuration's path; the output file is "output.hex" or "output.s19" beside it.
		public static string Config( string imageName, string image, string elements )
		{
			string dir = Directory.CreateTempSubdirectory("ChecksumMate").FullName;
			// The extension without its dot, "hex" or "s19", names both the input and the output
			// format.
			string format = Path.GetExtension(imageName).Substring(1);
			File.WriteAllText(Path.Combine(dir, imageName), image);
			string config = Path.Combine(dir, "config.xml");
			// The elements are inserted unescaped after the two file elements, so each caller must
			// pass well-formed XML.
			File.WriteAllText(config,
				"<ChecksumMate>" +
				"<InputFile format=\"" + format + "\" file=\"" + Path.Combine(dir, imageName) + "\"/>" +
				"<OutputFile format=\"" + format + "\" file=\"" + Path.Combine(dir, "output." + format) + "\"/>" +
				elements + "</ChecksumMate>");
			return config;
		}
		
		// Reads the configuration and calculates its checksums, as Program does.
		public static ChecksumMate Calculate( string config )
		{
			ChecksumMate checksumMate = new ChecksumMate();
			checksumMate.ReadXmlFile(config);
			checksumMate.CalculateChecksum();
			return checksumMate;
		}
		
		public static string[] Output( string config, string format )
		{
			// This file exists only once WriteBinaryFile has run.
			return File.ReadAllLines(Path.Combine(Path.GetDirectoryName(config), "output." + format));
		}
	}
}
