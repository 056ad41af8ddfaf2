/*
 * Merges resource collection files: it reads every .qrc file in a directory, collects the
 * non-blank text inside each RCC/qresource/file element, and writes the combined set as a single
 * new RCC document. Main drives the run, ReadRccFile parses each input with FindElements and
 * GetTextNodes, and WriteRccFile produces the output. The process exits with code 0 on success and
 * 1 on any other outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XmlMerger
{
	class Program
	{
		static void Main(string[] args)
		{
			Console.WriteLine("QRCMerger, by Jane Roe <jane.roe@mail.example>\n");

			if (args.Length != 2)
			{
				Console.WriteLine("Usage:\n  QRCMerger.exe <SourceDirectory> <Output.qrc>\n");
				Environment.Exit(1);
			}

			try
			{
				// Both paths are made absolute so that relative and absolute spellings of the
				// output file compare equal at the skip check below.
				string sourceDir = Path.GetFullPath(args[0]), outputFile = Path.GetFullPath(args[1]);
				// The set drops paths repeated across inputs using ordinal, case-sensitive
				// comparison, so "a.png" and "A.png" are both kept.
				ISet<string> fileList = new HashSet<string>();

				string[] files = Directory.GetFiles(sourceDir, "*.qrc");
				if (files.Length > 0)
				{
					foreach (string inputFile in files)
					{
						// The output file is skipped if it sits in the source directory, so a
						// rerun does not merge its own previous result; this match ignores case.
						if (!inputFile.Equals(outputFile, StringComparison.InvariantCultureIgnoreCase))
						{
							Console.WriteLine("Reading \"" + inputFile + "\"");
							foreach (string file in ReadRccFile(inputFile))
							{
								Console.WriteLine("  Adding \"" + file + "\"");
								fileList.Add(file);
							}
						}
						else
						{
							Console.WriteLine("Skipped \"" + inputFile + "\"");
						}
					}

					if (fileList.Count > 0)
					{
						Console.WriteLine("Writing \"" + outputFile + "\"");
						WriteRccFile(outputFile, fileList.ToList());
						Console.WriteLine("Completed.\n");
						Environment.Exit(0);
					}
					else
					{
						Console.Error.WriteLine("No resources have been found files!");
						Console.WriteLine();
						Environment.Exit(1);
					}
				}
				else
				{
					Console.Error.WriteLine("No input files!");
					Console.WriteLine();
					Environment.Exit(1);
				}
			}
			catch (Exception exception)
			{
				Console.Error.WriteLine("ERROR: " + exception.Message + " [" + exception.GetType().Name + "]");
				Console.WriteLine();
				Environment.Exit(1);
			}
		}

		static void WriteRccFile(string fileName, List<string> fileList)
		{
			XElement resource = new XElement("qresource");
			foreach (string file in fileList)
			{
				XElement fileNode = new XElement("file");
				fileNode.Add(new XText(file));
				resource.Add(fileNode);
			}
			XElement rccNode = new XElement("RCC");
			rccNode.Add(new XAttribute("version", "1.0"));
			rccNode.Add(resource);
			XDocument document = new XDocument(rccNode);
			// Null public and system ids produce a bare <!DOCTYPE RCC> line ahead of the root
			// element.
			document.AddFirst(new XDocumentType("RCC", null, null, null));
			document.Save(fileName);
		}
		
		static List<string> ReadRccFile(string fileName)
		{
			List<string> fileList = new List<string>();
			XDocument document;
			XmlReaderSettings settings = new XmlReaderSettings();
			// The reader's default DtdProcessing.Prohibit would throw on the DOCTYPE that
			// WriteRccFile emits, so DTDs are ignored instead.
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(fileName, settings))
			{
				document = XDocument.Load(reader);
			}
			// document.Document is the document itself, so this matches only a root element named
			// RCC.
			foreach (XElement rccMerger in FindElements(document.Document, "RCC"))
			{
				foreach (XElement resource in FindElements(rccMerger, "qresource"))
				{
					foreach (XElement file in FindElements(resource, "file"))
					{
						fileList.AddRange(GetTextNodes(file));
					}
				}
			}
			return fileList;
		}
		
		/// <summary>
		/// Only direct children are searched, matched by local name, case-sensitively and ignoring
		/// any namespace.
		/// </summary>
		static List<XElement> FindElements(XContainer container, string name)
		{
			List<XElement> list = new List<XElement>();
			foreach (XElement element in container.Elements())
			{
				if (element.Name.LocalName.Equals(name))
				{
					list.Add(element);
				}
			}
			return list;
		}

		static List<string> GetTextNodes(XElement element)
		{
			List<string> list = new List<string>();
			foreach (XNode node in element.DescendantNodes())
			{
				if (node.NodeType == XmlNodeType.Text)
				{
					XText text = node as XText;
					if ((text != null) && !String.IsNullOrWhiteSpace(text.Value))
					{
						list.Add(text.Value);
					}
				}
			}
			return list;
		}
	}
}
