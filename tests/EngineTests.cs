/*
 * Calls InstallEngine directly on throwaway temp folders to check its refusals: unsuitable install
 * folders, a changed installed manifest, unsafe zip entries, unsafe relative paths, links, a state
 * file written for another folder and unexpected stage folders. Each refusal is matched by its
 * exception message, and most tests also assert that nothing on disk changed. The helpers build an
 * engine and valid state files, and DownloadServiceTests reuses them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;
public class EngineTests {
 /// <summary>
 /// Also served by DownloadServiceTests.Publish and written into every State file.
 /// </summary>
 internal const string PackageSha256="f08a67cc0bb39b9e76b7ac889f11ee72567b0035da41bdcdd9b30a2db2797616";
 /// <summary>
 /// No cancellation, and progress reports are dropped.
 /// </summary>
 internal static InstallEngine Engine(){return new InstallEngine(CancellationToken.None,(text,percent)=>{});}
 internal static string Temp(){var d=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"));Directory.CreateDirectory(d);return d;}
 /// <summary>
 /// Wrong "root" records another folder; wrong "id" records a fixed id instead of
 /// InstallEngine.Id(root).
 /// </summary>
 internal static string State(string root,string wrong=null){return InstallEngine.Json().Serialize(new Installed{version="0.3.86-beta.36",package_sha256=PackageSha256,root=wrong=="root"?"/elsewhere":root,id=wrong=="id"?"000000000000":InstallEngine.Id(root)});}
 /// <summary>
 /// long adds a 60-character segment, root uses "/", files adds an unrelated file, and other
 /// release adds a state file with a different package hash.
 /// </summary>
 [Theory]
 [InlineData("long","Choose a short dedicated folder")]
 [InlineData("root","Choose a short dedicated folder")]
 [InlineData("files","This folder already contains files.")]
 [InlineData("other release","A different Ontolo release is installed here.")]
 public void InstallRefusesAnUnsuitableFolder(string kind,string message){var root=Temp();if(kind=="long")root=Path.Combine(root,new string('a',60));if(kind=="root")root="/";if(kind=="files")File.WriteAllText(Path.Combine(root,"project.txt"),"");if(kind=="other release")File.WriteAllText(Path.Combine(root,".ontolo-install.json"),"{\"package_sha256\":\"0\"}");Assert.StartsWith(message,Assert.Throws<IOException>(()=>Engine().Install(root,false)).Message);}
 /// <summary>
 /// An existing install is verified again, and the "{}" file manifest must fail that check.
 /// </summary>
 [Fact]
 public void RepairChecksTheInstallationAgain(){var root=Temp();File.WriteAllText(Path.Combine(root,".ontolo-install.json"),State(root));File.WriteAllText(Path.Combine(root,"distribution-manifest.json"),"{}");Assert.Equal("The installed file manifest does not match this release.",Assert.Throws<IOException>(()=>Engine().Install(root,false)).Message);}
 /// <summary>
 /// Ten valid entries under Ontolo/ plus one extra: a second root, a name differing only by case,
 /// an entry with link attributes, or a ".." segment. Without an extra the size check must fail.
 /// The stage stays empty every time, so the checks run before anything is written.
 /// </summary>
 [Theory]
 [InlineData("Other/b.txt","Unexpected package root.")]
 [InlineData("Ontolo/A.TXT","Duplicate or linked package entry.")]
 [InlineData("Ontolo/link","Duplicate or linked package entry.")]
 [InlineData("Ontolo/b/../c.txt","Unsafe package path.")]
 [InlineData(null,"Unexpected extracted package size.")]
 public void ExtractChecksEveryEntryBeforeWriting(string extra,string message){var dir=Temp();var archive=Path.Combine(dir,"package.zip");var stage=Path.Combine(dir,"stage");using(var z=ZipFile.Open(archive,ZipArchiveMode.Create)){foreach(var n in "a 1 2 3 4 5 6 7 8 9".Split(' '))using(var w=new StreamWriter(z.CreateEntry("Ontolo/"+n+".txt").Open()))w.Write(n);if(extra!=null)z.CreateEntry(extra).ExternalAttributes=extra=="Ontolo/link"?unchecked((int)0xA1FF0000):0;}Assert.Equal(message,Assert.Throws<IOException>(()=>Engine().Extract(archive,stage)).Message);Assert.Empty(Directory.GetFileSystemEntries(stage));}
 /// <summary>
 /// Covers empty, backslash, colon, empty segment, dot segments, trailing dot or space, NUL, and
 /// device names in any case, with or without an extension.
 /// </summary>
 [Theory]
 [InlineData("")][InlineData("a\\b")][InlineData("a:b")][InlineData("a//b")][InlineData("./a")][InlineData("a/..")][InlineData("a./b")][InlineData("a /b")][InlineData("a\0b")][InlineData("CON")][InlineData("nul.txt")][InlineData("a/COM1")][InlineData("lpt9.log")]
 public void ChildRefusesAnUnsafePath(string relative){Assert.Equal("Unsafe package path.",Assert.Throws<IOException>(()=>InstallEngine.Child("/tmp/r",relative)).Message);}
 /// <summary>
 /// Needs the ln command; the link points at /tmp, so a path through it must be refused.
 /// </summary>
 [Fact]
 public void ChildMapsAPlainPathUnderRootAndNotLinkedRefusesALink(){Assert.Equal("/tmp/r/a/b.txt",InstallEngine.Child("/tmp/r","a/b.txt"));var dir=Temp();Process.Start("ln","-s /tmp "+dir+"/link").WaitForExit();Assert.Throws<IOException>(()=>InstallEngine.NotLinked(Path.Combine(dir,"link","a")));}
 /// <summary>
 /// Both files must survive the refusal.
 /// </summary>
 [Theory]
 [InlineData("root")]
 [InlineData("id")]
 public void RemoveRefusesAStateFileOfAnotherFolder(string wrong){var root=Temp();File.WriteAllText(Path.Combine(root,"Ontolo.exe"),"");File.WriteAllText(Path.Combine(root,".ontolo-install.json"),State(root,wrong));Assert.Equal("Installation identity does not match.",Assert.Throws<IOException>(()=>Engine().Remove(root)).Message);Assert.Equal(2,Directory.GetFiles(root).Length);}
 /// <summary>
 /// A stage is the root name plus ".installing-" and 32 hex digits.
 /// </summary>
 [Fact]
 public void MoveReadyMovesTheStageIntoPlace(){var root=Path.Combine(Temp(),"Ontolo");var stage=root+".installing-"+Guid.NewGuid().ToString("N");Directory.CreateDirectory(stage);File.WriteAllText(Path.Combine(stage,"a.txt"),"a");Engine().MoveReady(stage,root);Assert.True(File.Exists(Path.Combine(root,"a.txt")));Assert.False(Directory.Exists(stage));}
 /// <summary>
 /// A ten-character suffix is refused by MoveReady and SafeDeleteStage. A 32-digit suffix passes,
 /// but the existing root stops the move. Either way the stage is kept.
 /// </summary>
 [Theory]
 [InlineData(".installing-0123456789","Unexpected installation stage.")]
 [InlineData(".installing-0123456789abcdef0123456789abcdef","The destination is no longer empty. Existing files were preserved.")]
 public void MoveReadyAndSafeDeleteStageRefuseAnUnexpectedStageOrRoot(string suffix,string message){var root=Path.Combine(Temp(),"Ontolo");var stage=root+suffix;Directory.CreateDirectory(stage);Directory.CreateDirectory(root);Assert.Equal(message,Assert.Throws<IOException>(()=>Engine().MoveReady(stage,root)).Message);if(message=="Unexpected installation stage.")Assert.Throws<IOException>(()=>InstallEngine.SafeDeleteStage(stage,root));Assert.True(Directory.Exists(stage));}
}
