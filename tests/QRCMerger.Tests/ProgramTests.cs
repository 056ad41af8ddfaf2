/*
 * Runs the built merger as a separate dotnet process against temporary folders of .qrc files, then
 * checks its exit code, console text and the merged XML it writes. Each test gets its own temp
 * directory, which Dispose deletes with all contents. Write creates files and subfolders inside
 * it, and Run starts the program and captures both output streams.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace XmlMerger.Tests
{
	public class ProgramTests : IDisposable
	{
		readonly string folder = Directory.CreateTempSubdirectory("qrcmerger").FullName;

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		string Write(string name, string text)
		{
			string path = Path.Combine(folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		static int Run(out string output, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "QRCMerger.dll"));
			foreach (string arg in args)
			{
				info.ArgumentList.Add(arg);
			}
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				// Stderr is read asynchronously while stdout is read on this thread, so neither
				// pipe can fill and block the child; the error text is appended after stdout.
				Task<string> error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				output += error.Result;
				return process.ExitCode;
			}
		}

		[Fact]
		public void MergesEachPathOnceAndSkipsTheOutputFile()
		{
			Write("a.qrc", "<!DOCTYPE RCC><RCC version=\"1.0\"><qresource prefix=\"/img\"><file alias=\"logo\">images/logo.png</file><file>shared.txt</file></qresource></RCC>");
			Write("b.qrc", "<RCC><qresource><file>shared.txt</file><file> </file><file>b.txt</file></qresource></RCC>");
			string outputFile = Write("all.qrc", "<RCC><qresource><file>old.txt</file></qresource></RCC>");

			// The output file sits inside the input folder, and old.txt is absent from the result,
			// so its existing content is not merged in.
			Assert.Equal(0, Run(out string output, folder, outputFile));
			Assert.Contains("Skipped \"" + outputFile + "\"", output);
			Assert.Contains("Completed.", output);
			XDocument document = XDocument.Load(outputFile);
			Assert.Equal("RCC", document.DocumentType.Name);
			Assert.Equal("1.0", document.Root.Attribute("version").Value);
			// shared.txt is listed in both inputs but appears once, and the blank entry is
			// dropped. The ordinal sort makes the check independent of merge order.
			Assert.Equal(new[] { "b.txt", "images/logo.png", "shared.txt" }, document.Root.Element("qresource").Elements("file").Select(file => file.Value).OrderBy(file => file, StringComparer.Ordinal));
		}

		[Fact]
		public void WrongArgumentCountPrintsUsage()
		{
			// Only one argument is passed.
			Assert.Equal(1, Run(out string output, folder));
			Assert.Contains("Usage:", output);
		}

		[Fact]
		public void ErrorPathsExitWithTheirMessage()
		{
			Assert.Equal(1, Run(out string output, folder, Path.Combine(folder, "out.qrc")));
			Assert.Contains("No input files!", output);

			Write("empty/blank.qrc", "<RCC><qresource><file> </file></qresource></RCC>");
			Write("empty/other.qrc", "<other><qresource><file>x.txt</file></qresource></other>");
			// Neither file yields a resource: one holds only a blank entry, and the other has a
			// non-RCC root.
			Assert.Equal(1, Run(out output, Path.Combine(folder, "empty"), Path.Combine(folder, "out.qrc")));
			Assert.Contains("No resources have been found files!", output);
			Assert.False(File.Exists(Path.Combine(folder, "out.qrc")));

			// The missing closing qresource tag makes this XML malformed.
			Write("broken/broken.qrc", "<RCC><qresource><file>a.txt</file></RCC>");
			Assert.Equal(1, Run(out output, Path.Combine(folder, "broken"), Path.Combine(folder, "out.qrc")));
			Assert.Contains("[XmlException]", output);
		}
	}
}
