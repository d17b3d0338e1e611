/*
 * Classifies an .exe or .dll file by reading its PE headers and its embedded application manifest.
 * The constructor calls GetPEInfo first and GetManifest second. GetPEInfo turns a PEAnalyzer's
 * header data into a bitness and a subsystem stored in the shared bitwin object, and also sets the
 * machineType, isDotNet, isNativeImage and sectionHeaderCount fields. GetManifest loads the whole
 * file, finds the raw manifest XML with FindXmlStart and FindXmlEnd, and reads its run level and
 * uiAccess attributes. Exceptions are swallowed, so callers get an object holding whatever was
 * worked out before a failure.
 */
using System;
using System.IO;
using System.Xml;

namespace PsfTooling.PeInfo
{
	/// <summary>
	/// Result of the manifest scan; ManifestType and ManifestHasElevation start at their zero
	/// values, None and NotSpecified.
	/// </summary>
	public class AnalyzedExeManifest
	{
		public ManifestTypes ManifestType;
		public ManifestRunLevels ManifestHasElevation;
		/// <summary>
		/// Set explicitly because the zero value of this enum is False, not NotSpecified.
		/// </summary>
		public ManifestUIAcccesses ManifestUIAccess = ManifestUIAcccesses.NotSpecified;
	}

	public class AnalyzedPeInfo
	{
		public string pathname;
		public BitWin bitwin;
		public ushort machineType;
		public bool isDotNet;
		public bool isNativeImage;
		public int sectionHeaderCount;

		/// <summary>
		/// Initialised here so a path that is never analysed still exposes a manifest result
		/// holding only defaults.
		/// </summary>
		public AnalyzedExeManifest AnalyzedExeManifest = new AnalyzedExeManifest();

		public AnalyzedPeInfo(string PathName)
		{
			this.pathname = PathName;
			this.bitwin = new BitWin();

			// Only names ending in .exe or .dll, in any letter case, are opened; a null path or
			// any other extension is marked NOTPEFORMAT without touching the file.
			if (PathName != null && (PathName.ToLower().EndsWith(".exe") || PathName.ToLower().EndsWith(".dll")))
			{
				try
				{
					// GetPEInfo fills this.bitwin in place and returns that same object, so the
					// assignment keeps the reference unchanged.
					this.bitwin = this.GetPEInfo(PathName);
					this.AnalyzedExeManifest = this.GetManifest(PathName);
				}
				catch { }
			}
			else this.bitwin.exebittype = ExeBitType.NOTPEFORMAT;
		}

		/// <summary>
		/// Machine types other than I386, AMD64 and IA64 leave exebittype as it was, and subsystems
		/// other than native, GUI and console leave exewintype as it was.
		/// </summary>
		private BitWin GetPEInfo(string PathName)
		{
			try
			{
				PEAnalyzer analyzer = new PEAnalyzer(PathName);
				if (analyzer.ImageDosHeader.HeaderValidated == true)
				{
					if (analyzer.PESignatureVerified == true)
					{
						this.machineType = analyzer.pecoff_header.machine;
						switch (analyzer.pecoff_header.machine)
						{
							case (ushort)IMAGE_MACHINETYPES.I386:
							{
								// Intel I386, Intel i486(SX),Intel i586(SX and DX), Intel PRO / 200
								// https://en.wikipedia.org/wiki/Portable_Executable#cite_ref-11

								if (analyzer.pecoff_header.Cor20 != null)
								{   // MANAGED CODE
									this.isDotNet = true;
									// For example Flags 0x00020001 (ILONLY plus 32BITPREFERRED)
									// sets prefer32bit and falls through to AnyCPU, while Flags
									// 0x3 sets prefer32bit and gives x86.
									if ((analyzer.pecoff_header.Cor20.Flags & (uint)COR20HEADER_FLAGS.COMIMAGE_FLAGS_32BITREQUIRED) != 0
										||
										(analyzer.pecoff_header.Cor20.Flags & (uint)COR20HEADER_FLAGS.COMIMAGE_FLAGS_32BITPREFERRED) != 0)
									{
										this.bitwin.prefer32bit = true;
									}

									if ((analyzer.pecoff_header.Cor20.Flags & (uint)COR20HEADER_FLAGS.COMIMAGE_FLAGS_32BITREQUIRED) != 0)
									{   // https://docs.microsoft.com/en-us/dotnet/standard/native-interop/cross-platform
										this.bitwin.exebittype = ExeBitType.x86;
									}
									else
									if ((analyzer.pecoff_header.Cor20.Flags & (uint)COR20HEADER_FLAGS.COMIMAGE_FLAGS_ILONLY) != 0)
									{
										// https://docs.microsoft.com/en-us/dotnet/framework/tools/corflags-exe-corflags-conversion-tool
										this.bitwin.exebittype = ExeBitType.AnyCPU;
									}
									else
									{
										// Managed but neither 32-bit-required nor IL-only, so the
										// bitness can only be read from the path of a native image
										// cache. For example
										// ".../ASSEMBLY/NATIVEIMAGES_V4.0.30319_64/X/X.NI.DLL"
										// contains "_64/" and becomes x64.
										this.bitwin.exebittype = ExeBitType.Unknown;
										// Upper-casing makes the match case-insensitive, and
										// backslashes become the forward slashes the patterns use.
										string PathNameUpped = PathName.ToUpper().Replace('\\', '/');
										if (PathNameUpped.EndsWith(".NI.DLL") || PathNameUpped.EndsWith(".NI.EXE"))
										{
											this.isNativeImage = true;
											if (PathNameUpped.Contains(@"ASSEMBLY/NATIVEIMAGES_V"))
											{   // could be v4.0.30319_32 or v4.0.30319_64
												if (PathNameUpped.Contains(@"_32/")) this.bitwin.exebittype = ExeBitType.x86;
												else
												if (PathNameUpped.Contains(@"_64/")) this.bitwin.exebittype = ExeBitType.x64;
											}
										}
									}
								}
								else
								{   // NATIVE CODE
									this.bitwin.exebittype = ExeBitType.x86;
								}
								break;
							}
							case (ushort)IMAGE_MACHINETYPES.AMD64:
							{
								// AMD/Intel x64

								if (analyzer.pecoff_header.Cor20 != null)
								{   // MANAGED CODE
									// In a 64-bit header, managed code without 32BITREQUIRED is
									// x64-only, with or without ILONLY.
									this.isDotNet = true;

									// A 32BITREQUIRED flag still wins over the 64-bit machine
									// type.
									if ((analyzer.pecoff_header.Cor20.Flags & (uint)COR20HEADER_FLAGS.COMIMAGE_FLAGS_32BITREQUIRED) != 0)
									{
										this.bitwin.exebittype = ExeBitType.x86;
									}
									else
									if ((analyzer.pecoff_header.Cor20.Flags & (uint)COR20HEADER_FLAGS.COMIMAGE_FLAGS_ILONLY)
										!= 0)
									{
										this.bitwin.exebittype = ExeBitType.x64;
									}
									else
									{
										this.bitwin.exebittype = ExeBitType.x64;

										// https://docs.microsoft.com/en-us/dotnet/framework/tools/corflags-exe-corflags-conversion-tool
									}
								}
								else
								{   // NATIVE CODE
									this.bitwin.exebittype = ExeBitType.x64;
								}
								break;
							}
							case (ushort)IMAGE_MACHINETYPES.IA64: // Intel Itanium- no AnyCPU
							{
								this.bitwin.exebittype = ExeBitType.x64;
								break;
							}
						}

						// OH_Wnotplus is checked before OH_Wplus; only the first non-null one
						// supplies the subsystem.
						if (analyzer.pecoff_header.OH_Wnotplus != null)
						{
							switch (analyzer.pecoff_header.OH_Wnotplus.Subsystem)
							{
								case (ushort)IMAGE_WINDOWS_SUBSYSTEM.NATIVE:
								{
									this.bitwin.exewintype = ExeWinType.Native;
									break;
								}
								case (ushort)IMAGE_WINDOWS_SUBSYSTEM.WINDOWS_GUI:
								{
									this.bitwin.exewintype = ExeWinType.Gui;
									break;
								}
								case (ushort)IMAGE_WINDOWS_SUBSYSTEM.WINDOWS_CUI:
								{
									this.bitwin.exewintype = ExeWinType.Console;
									break;
								}
							}
						}
						else if (analyzer.pecoff_header.OH_Wplus != null)
						{
							switch (analyzer.pecoff_header.OH_Wplus.Subsystem)
							{
								case (ushort)IMAGE_WINDOWS_SUBSYSTEM.NATIVE:
								{
									this.bitwin.exewintype = ExeWinType.Native;
									break;
								}
								case (ushort)IMAGE_WINDOWS_SUBSYSTEM.WINDOWS_GUI:
								{
									this.bitwin.exewintype = ExeWinType.Gui;
									break;
								}
								case (ushort)IMAGE_WINDOWS_SUBSYSTEM.WINDOWS_CUI:
								{
									this.bitwin.exewintype = ExeWinType.Console;
									break;
								}
							}
						}
					}
				}
				else
				{   // no PE header, but it could be dotNet? or scripted?
					this.bitwin.exebittype = ExeBitType.NOTPEFORMAT;
					this.bitwin.exewintype = ExeWinType.NOTPEFORMAT;
				}
				// The section count is taken whenever the header object exists, even when the PE
				// signature was not verified.
				if (analyzer != null && analyzer.pecoff_header != null && analyzer.pecoff_header.SectionHeaders != null)
				{
					this.sectionHeaderCount = analyzer.pecoff_header.SectionHeaders.Count;
				}
			}
			catch { }

			return (this.bitwin);
		}

		private AnalyzedExeManifest GetManifest(string filepath)
		{
			AnalyzedExeManifest ExeManifest = new AnalyzedExeManifest();

			try
			{
				byte[] buff = null;
				int bytesread = -1;
				FileInfo fi = new FileInfo(filepath);

				using (BinaryReader br = new BinaryReader(File.OpenRead(filepath)))
				{
					// The whole file is read into memory, and the cast to int limits the read
					// length to int range.
					buff = new byte[fi.Length];
					bytesread = br.Read(buff, 0, (int)fi.Length);
				}
				// A short read skips the manifest search entirely, returning the default result.
				if (buff != null && bytesread == fi.Length)
				{
					// convert this to an xml reader logic stream
					long xmlstart = this.FindXmlStart(buff, fi.Length);
					if (xmlstart >= 0)
					{
						long xmlend = this.FindXmlEnd(buff, fi.Length, xmlstart);
						if (xmlend >= 0)
						{
							// FindXmlEnd returns the offset of the closing '>', hence the +1. For
							// example start 100 and end 599 give a 500-byte stream.
							using (MemoryStream memstream = new MemoryStream(buff, (int)xmlstart, (int)(xmlend - xmlstart + 1)))
							{
								try
								{
									using (XmlReader reader = XmlReader.Create(memstream))
									{
										// Set before any node is read, so a manifest that fails to
										// parse partway still reports Internal along with any
										// attributes read so far.
										ExeManifest.ManifestType = ManifestTypes.Internal;

										while (reader.Read())
										{
											switch (reader.NodeType)
											{
												case XmlNodeType.Element:
													string nn = reader.LocalName.ToUpper();
													// Element names are compared upper-cased and without
													// their prefix, so "asmv3:requestedExecutionLevel"
													// matches too.
													if ((nn == "REQUESTEDEXECUTIONLEVEL"
														|| nn == "FILEEXCLUSION") && reader.HasAttributes)
													{
														try
														{
															// When the attribute is absent, GetAttribute yields
															// null and ToString throws. The catch swallows this
															// and keeps the previous value. Values are
															// upper-cased, so "requireAdministrator" matches.
															switch (reader.GetAttribute("level").ToString().ToUpper())
															{
																case "ASINVOKER":
																	ExeManifest.ManifestHasElevation = ManifestRunLevels.AsInvoker;
																	break;
																case "HIGHESTAVAILABLE":
																	ExeManifest.ManifestHasElevation = ManifestRunLevels.HighestAvailable;
																	break;
																case "REQUIREADMINISTRATOR":
																	ExeManifest.ManifestHasElevation = ManifestRunLevels.RequireAdministrator;
																	break;
															}
														}
														catch { }
														// Checked independently of level, so an element
														// carrying only uiAccess still updates it. A later
														// matching element overwrites values from an earlier
														// one.
														try
														{
															switch (reader.GetAttribute("uiAccess").ToString().ToUpper())
															{
																case "FALSE":
																	ExeManifest.ManifestUIAccess = ManifestUIAcccesses.False;
																	break;
																case "TRUE":
																	ExeManifest.ManifestUIAccess = ManifestUIAcccesses.True;
																	break;
															}
														}
														catch { }
													}

													break;
												case XmlNodeType.Attribute:
													break;
												case XmlNodeType.Text:
													break;
												case XmlNodeType.CDATA:
													break;
												case XmlNodeType.EntityReference:
													break;
												case XmlNodeType.Entity:
													break;
												case XmlNodeType.ProcessingInstruction:
													break;
												case XmlNodeType.Whitespace:
													break;
												case XmlNodeType.SignificantWhitespace:
													break;
												case XmlNodeType.EndElement:
													break;
												case XmlNodeType.EndEntity:
													break;
												case XmlNodeType.XmlDeclaration:
													break;
											}
										}
									}
								}
								catch (Exception ex)
								{
									// could not find namespace prefix
									_ = ex.Message;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				_ = ex.Message;
			}
			return (ExeManifest);
		}

		/// <summary>
		/// Searches for "&lt;assembly" or "&lt;asmv1:assembly", lower-casing each byte as a char.
		/// The text is found only where it is stored one byte per character.
		/// </summary>
		private long FindXmlStart(byte[] buff, long length)
		{
			// we don't know where the XmlStart is; search the last 10% first
			const long ReturnFailure = -1;
			string xmlstring = "<assembly";
			string xmlstring2 = "<asmv1:assembly";
			// For a 1000-byte file offpoint is 900, so the first pass scans offsets 900 to 999.
			long offpoint = length * 9 / 10; // 90.0%
			int totalgoodbytes = 0;
			int totalgood2 = 0;

			for (long offset = offpoint; offset < length; offset++)
			{
				if (char.ToLower((char)buff[offset]) == xmlstring[totalgoodbytes])
				{
					totalgoodbytes++;
					if (totalgoodbytes == xmlstring.Length)
					{
						// offset is the last matched byte, so subtracting the pattern length and
						// adding one gives the offset of '<'.
						return (offset - totalgoodbytes + 1);
					}
				}
				else totalgoodbytes = 0;
				if (char.ToLower((char)buff[offset]) == xmlstring2[totalgood2])
				{
					totalgood2++;
					if (totalgood2 == xmlstring2.Length)
					{
						return (offset - totalgood2 + 1);
					}
				}
				else totalgood2 = 0;
			}
			totalgoodbytes = 0;
			totalgood2 = 0;
			// The second pass scans from the start up to offpoint plus the pattern length, 0 to
			// 908 in the 1000-byte example. This lets a match that begins just before offpoint and
			// crosses into the first pass's range still be found.
			for (long offset = 0; offset < (offpoint + xmlstring.Length); offset++)
			{
				if (char.ToLower((char)buff[offset]) == xmlstring[totalgoodbytes])
				{
					totalgoodbytes++;
					if (totalgoodbytes == xmlstring.Length)
					{
						return (offset - totalgoodbytes + 1);
					}
				}
				else totalgoodbytes = 0;
				if (char.ToLower((char)buff[offset]) == xmlstring2[totalgood2])
				{
					totalgood2++;
					if (totalgood2 == xmlstring2.Length)
					{
						return (offset - totalgood2 + 1);
					}
				}
				else totalgood2 = 0;
			}
			return (ReturnFailure);
		}

		/// <summary>
		/// Unlike FindXmlStart, this returns the offset of the last byte of the closing tag, not
		/// its first, so the caller's length is end minus start plus one.
		/// </summary>
		private long FindXmlEnd(byte[] buff, long length, long start)
		{
			string xmlstring = "</assembly>";
			string xmlstring2 = "</asmv1:assembly>";
			const long ReturnFailure = -1;

			// A negative start or one within the last byte of the buffer returns -1 without
			// scanning.
			if (start >= 0 && start < (length - 1))
			{
				int totalgoodbytes = 0;
				int totalgood2 = 0;

				for (long offset = start; offset < length; offset++)
				{
					if (char.ToLower((char)buff[offset]) == xmlstring[totalgoodbytes])
					{
						totalgoodbytes++;
						if (totalgoodbytes == xmlstring.Length)
						{
							return offset;
						}
					}
					else totalgoodbytes = 0;
					if (char.ToLower((char)buff[offset]) == xmlstring2[totalgood2])
					{
						totalgood2++;
						if (totalgood2 == xmlstring2.Length)
						{
							return offset;
						}
					}
					else totalgood2 = 0;
				}
			}
			return (ReturnFailure);
		}
	}
}
