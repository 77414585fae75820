using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ALRATO.Shared;
using ALRATO.Shared.Util;
using LorlaRio.FrameworkExceptions.Console;
using LorlaRio.FrameworkExceptions.MultiLanguage;
using Xunit;
using FEx = LorlaRio.FrameworkExceptions;

namespace FSClientLauncher.Tests
{
	public class SharedLibraryTests
	{
		[Fact]
		public void VersionGettersParseTheBuiltAssemblyVersion()
		{
			Assert.Equal(new Version(4, 8, 0), FEx.VersionUtilities.GetAssemblyFileVersion());
			Assert.Equal("4.8", FEx.VersionUtilities.GetAssemblyDisplayVersion());
			Assert.Equal("4.8", VersionUtilities.GetAssemblyDisplayVersion());
		}

		[Fact]
		public void CompareVersionsIsNumericPerPartAndLongerFollows()
		{
			Assert.True(FEx.VersionUtilities.CompareVersions("1.10", "1.9") > 0);
			Assert.True(FEx.VersionUtilities.CompareVersions("1.2", "1.2.0") < 0);
			Assert.True(FEx.VersionUtilities.CompareVersions(null, "1") < 0);
			Assert.Equal(new Version(2, 1, 0, 0), FEx.VersionUtilities.Pad(new Version(2, 1)));
			Assert.Equal(new Version(2, 1), FEx.VersionUtilities.Trim(new Version(2, 1, 0, 0)));
			Assert.Equal(new Version(2, 1, 0, 5), FEx.VersionUtilities.Trim(new Version(2, 1, 0, 5)));
			Assert.Equal(new Version(2, 1, 0, 5), VersionUtilities.Trim(new Version(2, 1, 0, 5)));
			Assert.Throws<ArgumentOutOfRangeException>(() => FEx.VersionUtilities.Truncate(new Version(1, 2), 5));
		}

		[Fact]
		public void CryptoRoundTripsAndDiffersFromPlainText()
		{
			var encoded = FrameworkCrypto.Encrypt("secret");
			Assert.NotEqual("secret", encoded);
			Assert.Equal("secret", FrameworkCrypto.Decrypt(encoded));
		}

		[Fact]
		public void ByteArraysCompareAndZipRoundTrips()
		{
			var data = Enumerable.Range(0, 15).Select(i => (byte)i).ToArray();
			var other = (byte[])data.Clone();
			Assert.True(ByteArrayUtil.Equals(data, other));
			other[14] = 99;
			Assert.False(ByteArrayUtil.Equals(data, other));
			Assert.True(ByteArrayUtil.StartsWith(data, new byte[] { 0, 1 }));
			Assert.False(ByteArrayUtil.StartsWith(new byte[] { 0 }, new byte[] { 0, 1 }));
			Assert.Equal(data, ByteArrayUtil.ZipToArray(ByteArrayUtil.ArrayToZip(data)));
			var xe = new XElement("root", new XElement("a", "b"));
			Assert.Equal(xe.ToString(), ByteArrayUtil.ZipToXElement(ByteArrayUtil.XElementToZip(xe)).ToString());
		}

		[Fact]
		public void FileUtilCreatesDirectoriesAndRelativePaths()
		{
			var dir = Path.Combine(Path.GetTempPath(), "fsutil" + Guid.NewGuid().ToString("N"));
			File.WriteAllText(Path.Combine(FileUtil.CreateDirectory(dir).FullName, "x.txt"), "x");
			Assert.Empty(FileUtil.CreateDirectory(dir, true).GetFiles());
			Assert.Equal(Path.Combine("c", "d.txt"), FileUtil.GetRelativePath(dir, Path.Combine(dir, "c", "d.txt")));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ImageFormatsMapToExtensions()
		{
			Assert.Equal("png", ImageUtil.GetFileType(ImageFormat.Png));
			Assert.Equal("bmp", ImageUtil.GetFileType(ImageFormat.MemoryBmp));
		}

		[Fact]
		public void EnumerableExtensionsChunkDistinctAndOrderBySample()
		{
			var chunks = FEx.EnumarableExtensions.Chunk(Enumerable.Range(1, 5), 2).Select(c => c.ToArray()).ToArray();
			Assert.Equal(new[] { 5 }, chunks[2]);
			foreach (var buffered in new[] { EnumerableExtensions.Chunk(Enumerable.Range(1, 5), 2).ToList(), FEx.EnumarableExtensions.Chunk(Enumerable.Range(1, 5), 2).ToList() })
			{
				Assert.Equal<IEnumerable<int>>(new[] { new[] { 1, 2 }, new[] { 3, 4 }, new[] { 5 } }, buffered);
			}
			var disposed = false;
			IEnumerable<int> Source() { try { yield return 1; yield return 2; yield return 3; } finally { disposed = true; } }
			FEx.EnumarableExtensions.Chunk(Source(), 2).First();
			Assert.True(disposed);
			Assert.Equal(new[] { "aa", "b" }, FEx.EnumarableExtensions.DistinctBy(new[] { "aa", "b", "cc" }, s => s.Length));
			Assert.Equal(new[] { 3, 1, 2 }, FEx.EnumarableExtensions.OrderBySample(new[] { 1, 2, 3 }, new[] { 3, 1 }));
			var longSample = Enumerable.Range(0, 11).Select(i => i.ToString()).ToArray();
			Assert.Equal(new[] { "3", null }, FEx.EnumarableExtensions.OrderBySample(new[] { null, "3" }, longSample));
			Assert.Equal(new[] { "3", null }, EnumerableExtensions.OrderBySample(new[] { null, "3" }, longSample));
			Assert.Equal("a1", FEx.EnumarableExtensions.ToDictionaryChecked(new[] { "a1", "a2" }, s => s[0], s => s)['a']);
		}

		public interface IBase { int Value { get; } }
		public interface IDerived : IBase { }
		public class Base { public int this[int i] => i; public int this[string s] => 0; }
		public class Derived : Base { }

		[Fact]
		public void ReflectionFindsInheritedAndOverloadedProperties()
		{
			Assert.NotNull(typeof(IDerived).GetPropertyRecursive("Value"));
			var pi = typeof(Derived).GetPropertyRecursive("Item", new[] { typeof(int) });
			Assert.Equal(typeof(int), pi.GetIndexParameters()[0].ParameterType);
			Assert.Equal("System.Nullable<System.Int32>[]", typeof(int?[]).GetCodeFullname());
		}

		[Fact]
		public void XmlGetOrCreateElementReusesTheChild()
		{
			var root = new XElement("root");
			var a = FEx.XmlExtensions.GetOrCreateElement(root, "a");
			Assert.Same(a, FEx.XmlExtensions.GetOrCreateElement(root, "a"));
			Assert.Single(root.Elements());
		}

		[Fact]
		public void LoggerWritesIndentedLinesToListeners()
		{
			var file = Path.GetTempFileName();
			var seen = new List<FEx.FSLoggerEventArgs>();
			using (FEx.FSLogger.CreateFileListener(file))
			using (FEx.FSLogger.CreateDelegateListener(seen.Add))
			{
				using (FEx.FSLogger.Indent())
				{
					FEx.FSLogger.Log("hello");
				}
				FEx.FSLogger.LogAppend(" more");
				FEx.FSLogger.LogException(new InvalidOperationException("outer", new Exception("inner")));
			}
			Assert.ThrowsAny<IOException>(() => FEx.FSLogger.CreateFileListener(Path.Combine(file + ".missing", "x.log")));
			FEx.FSLogger.Log("not seen");
			Assert.Equal(1, seen[0].Indent);
			Assert.False(seen[1].NewLine);
			var text = File.ReadAllText(file);
			Assert.Contains("\t\thello more", text);
			Assert.Contains("System.InvalidOperationException: outer", text);
			Assert.Contains("System.Exception: inner", text);
			Assert.DoesNotContain("not seen", text);
			File.Delete(file);
		}

		[Fact]
		public void NonBlockingConsoleWritesInOrder()
		{
			var old = Console.Out;
			var sw = new StringWriter();
			Console.SetOut(sw);
			try
			{
				NonBlockingConsole.Write("a");
				NonBlockingConsole.WriteLine("b");
				NonBlockingConsole.Write(null);
				for (int i = 0; i < 100 && sw.ToString() != "ab" + Environment.NewLine; i++)
				{
					System.Threading.Thread.Sleep(20);
				}
			}
			finally
			{
				Console.SetOut(old);
			}
			Assert.Equal("ab" + Environment.NewLine, sw.ToString());
		}

		[Fact]
		public void HelpTopicsNormaliseTheAnchor()
		{
			FEx.IHelpTopic topic = new FEx.HelpTopic("intro", "##x");
			Assert.Equal("doc/intro.html#x", topic.RelativeUrl);
			Assert.Null(new HelpTopic(new HelpTopic("intro", "a"), " ").Anchor);
			Assert.Equal("doc/intro.html", new HelpTopic("intro").ToString());
		}

		[Fact]
		public void ExceptionsCarryMLKeyAndInheritSeverity()
		{
			var inner = new FrameworkApplicationException(new MLKeyText(new MLKey("k1"), "text"), 3);
			Assert.Equal("text", inner.Message);
			Assert.Equal(new MLKey("k1"), inner.MLKey);
			Assert.Equal(3, new FrameworkApplicationException("outer", inner).Severity);
			Assert.Equal(5, new FEx.FrameworkApplicationException("outer", 5, inner).Severity);
			Assert.True(MLKey.IsKey("_key"));
			Assert.False(new MLKey("a").Equals("a"));
		}

		[Fact]
		public void EscapedCommandLineKeepsEachArgument()
		{
			Assert.Equal("-a \"b c\" \"\" \"d\\\"e\" \"f g\\\\\"",
				FSUtils.EscapeCommandLineArgs(new[] { "-a", "b c", "", "d\"e", "f g\\" }));
			Assert.Equal(@"C:\x\y", FSUtils.EscapeCommandLineArgs(new[] { @"C:\x\y" }));
		}
	}
}
