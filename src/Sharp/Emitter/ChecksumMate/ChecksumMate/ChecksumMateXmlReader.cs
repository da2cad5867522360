/*
 * Loads an XML settings file and copies values from each direct child of its root element into
 * fields of the supplied ChecksumMate object, choosing the fields by the child's element name.
 * Single-value settings are overwritten, so a repeated element keeps its last values. These are
 * the project, the input and output file and format, and each checksum group's type, width, fill
 * byte, address and createfile flag. Range and ChangeData elements append to lists, so repeats
 * accumulate in document order. Nothing is validated or caught here: a missing attribute makes
 * Attributes[...] null and .Value throw, and an unparsable number throws out of Read.
 */
using System;
using System.Xml;

namespace ChecksumMateNamespace
{
	// XML ?? ?? ?????.
	class ChecksumMateXmlReader
	{
		// ????
		
		
		// ???
		
		// XML ?? ?? ?????.
		public void Read( String file, ChecksumMate checksumMate )
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With a null resolver, Load does not fetch external resources such as a DTD or
			// external entities that the file references.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(file);
			
			XmlElement root = xmlDoc.DocumentElement;
			// Only the root's direct children are visited; deeper elements are never read, and the
			// root's own name is not checked.
			XmlNodeList xmlNodeList = root.ChildNodes;
			
			foreach(XmlNode node in xmlNodeList)
			{
				// Names match case-sensitively; comment and text nodes are named "#comment" and
				// "#text", match no case and are skipped, as are unknown element names.
				switch(node.Name)
				{
					case "Info":
						// ???? ???? ????.
						checksumMate.infoProject = node.Attributes["project"].Value;
						break;
					// A format other than exactly "hex" or "s19" leaves inputFileFormat at
					// whatever value it already had, and the file name is still stored; OutputFile
					// follows the same rule.
					case "InputFile":
						// ???? ????? ??? ?????.
						if(node.Attributes["format"].Value == "hex")
						{
							checksumMate.inputFileFormat = FileFormat.Hex;
						}
						else if(node.Attributes["format"].Value == "s19")
						{
							checksumMate.inputFileFormat = FileFormat.S19;
						}
						
						checksumMate.inputFileFile = node.Attributes["file"].Value;
						break;
					case "OutputFile":
						// ????? ????? ??? ?????.
						if(node.Attributes["format"].Value == "hex")
						{
							checksumMate.outputFileFormat = FileFormat.Hex;
						}
						else if(node.Attributes["format"].Value == "s19")
						{
							checksumMate.outputFileFormat = FileFormat.S19;
						}
						
						checksumMate.outputFileFile = node.Attributes["file"].Value;
						break;
					// Start and end are appended as a pair, so index i in the start list and index
					// i in the end list describe one range. AllowHexSpecifier accepts bare hex
					// digits with no "0x" prefix, e.g. start="8000" gives 32768, and a value above
					// FFFFFFFFFFFFFFFF throws OverflowException.
					case "AddressRange":
						// ??? ???? ??? ????? ?? ??? ?????.
						checksumMate.addressRangeStartList.Add(
						UInt64.Parse(node.Attributes["start"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						checksumMate.addressRangeEndList.Add(
						UInt64.Parse(node.Attributes["end"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						break;
					case "ChecksumRange":
						// ???? ??? ????? ?? ??? ?????.
						checksumMate.checksumRangeStartList.Add(
						UInt64.Parse(node.Attributes["start"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						checksumMate.checksumRangeEndList.Add(
						UInt64.Parse(node.Attributes["end"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						break;
					// The two RomTest ranges and the CVN range follow the same paired hex parsing,
					// each into its own pair of lists.
					case "RomTestChecksumRange0":
						checksumMate.romTestChecksumRangeStartList.Add(
						UInt64.Parse(node.Attributes["start"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						checksumMate.romTestChecksumRangeEndList.Add(
						UInt64.Parse(node.Attributes["end"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						break;
					case "RomTestChecksumRange1":
						checksumMate.romTestC1ChecksumRangeStartList.Add(
						UInt64.Parse(node.Attributes["start"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						checksumMate.romTestC1ChecksumRangeEndList.Add(
						UInt64.Parse(node.Attributes["end"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						break;
					case "CvnChecksumRange":
						checksumMate.cvnChecksumRangeStartList.Add(
						UInt64.Parse(node.Attributes["start"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						checksumMate.cvnChecksumRangeEndList.Add(
						UInt64.Parse(node.Attributes["end"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						break;
					// The address is parsed as hex, while data is stored as the raw attribute
					// string without interpretation; address i pairs with data i.
					case "ChangeData":
						// ?? ???? ?? ????? ?? ?? ?? ?? ??? ?????.
						checksumMate.changeDataAddressList.Add(
						UInt64.Parse(node.Attributes["address"].Value, System.Globalization.NumberStyles.AllowHexSpecifier) );
						checksumMate.changeDataDataList.Add(
						node.Attributes["data"].Value );
						break;
					// A type other than exactly "normal" or "crc32" leaves checksumType unchanged,
					// while the remaining attributes are still read and required.
					case "Checksum":
						// ???? ?,???,?? ? ?? ??? ?????.
						if(node.Attributes["type"].Value == "normal")
						{
							checksumMate.checksumType = ChecksumType.Normal;
						}
						else if(node.Attributes["type"].Value == "crc32")
						{
							checksumMate.checksumType = ChecksumType.Crc32;
						}
						
						// "byte" is parsed as decimal but "fillbyte" as hex: fillbyte="FF" gives
						// 255, whereas byte="FF" throws FormatException, and either above 255
						// overflows. The address is a UInt32, so more than eight hex digits
						// overflow even though range bounds accept 64 bits.
						checksumMate.checksumByte = Byte.Parse(node.Attributes["byte"].Value);										// ???? ???? ???
						checksumMate.checksumFillByte = Byte.Parse(node.Attributes["fillbyte"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);	// ?????? ?????.
						checksumMate.checksumAddress = UInt32.Parse(node.Attributes["address"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);			// ?????? ????.
						// Only the exact string "yes" sets the flag; "Yes", "true" or "1" all give
						// false.
						if(  node.Attributes["createfile"].Value == "yes" )
						{
							checksumMate.checksumCreateFile = true;
						}
						else
						{
							checksumMate.checksumCreateFile = false;
						}
						break;
					// RomTestChecksum0, RomTestChecksum1 and CvnChecksum repeat the Checksum rules
					// for type, byte, fillbyte, address and createfile, each writing its own set
					// of fields.
					case "RomTestChecksum0":
						if(node.Attributes["type"].Value == "normal")
						{
							checksumMate.romTestChecksumType = ChecksumType.Normal;
						}
						else if(node.Attributes["type"].Value == "crc32")
						{
							checksumMate.romTestChecksumType = ChecksumType.Crc32;
						}
						
						checksumMate.romTestChecksumByte = Byte.Parse(node.Attributes["byte"].Value);										// ???? ???? ???
						checksumMate.romTestChecksumFillByte = Byte.Parse(node.Attributes["fillbyte"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);	// ?????? ?????.
						checksumMate.romTestChecksumAddress = UInt32.Parse(node.Attributes["address"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);			// ?????? ????.
						if(  node.Attributes["createfile"].Value == "yes" )
						{
							checksumMate.romTestChecksumCreateFile = true;
						}
						else
						{
							checksumMate.romTestChecksumCreateFile = false;
						}
						break;
					case "RomTestChecksum1":
						if(node.Attributes["type"].Value == "normal")
						{
							checksumMate.romTestC1ChecksumType = ChecksumType.Normal;
						}
						else if(node.Attributes["type"].Value == "crc32")
						{
							checksumMate.romTestC1ChecksumType = ChecksumType.Crc32;
						}
						
						checksumMate.romTestC1ChecksumByte = Byte.Parse(node.Attributes["byte"].Value);										// ???? ???? ???
						checksumMate.romTestC1ChecksumFillByte = Byte.Parse(node.Attributes["fillbyte"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);	// ?????? ?????.
						checksumMate.romTestC1ChecksumAddress = UInt32.Parse(node.Attributes["address"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);			// ?????? ????.
						if(  node.Attributes["createfile"].Value == "yes" )
						{
							checksumMate.romTestC1ChecksumCreateFile = true;
						}
						else
						{
							checksumMate.romTestC1ChecksumCreateFile = false;
						}
						break;
					case "CvnChecksum":
						if(node.Attributes["type"].Value == "normal")
						{
							checksumMate.cvnChecksumType = ChecksumType.Normal;
						}
						else if(node.Attributes["type"].Value == "crc32")
						{
							checksumMate.cvnChecksumType = ChecksumType.Crc32;
						}
						
						checksumMate.cvnChecksumByte = Byte.Parse(node.Attributes["byte"].Value);										// ???? ???? ???
						checksumMate.cvnChecksumFillByte = Byte.Parse(node.Attributes["fillbyte"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);	// ?????? ?????.
						checksumMate.cvnChecksumAddress = UInt32.Parse(node.Attributes["address"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);			// ?????? ????.
						if(  node.Attributes["createfile"].Value == "yes" )
						{
							checksumMate.cvnChecksumCreateFile = true;
						}
						else
						{
							checksumMate.cvnChecksumCreateFile = false;
						}
						break;
				}
			}
		}
	}
}
