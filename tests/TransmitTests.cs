/*
 * Checks size formatting directly, then runs the whole program end to end. Each test starts
 * TransmitDoc.exe and PhoneStub.exe under mono in a fresh temp folder. It then waits for text they
 * print or for windows found by title through xwininfo, and clicks buttons with xdotool. Each test
 * sets the phone's folder contents, capacity and version to produce one outcome. Dispose kills
 * leftover processes and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TransmitDoc.Tests
{
	public class GetFileSizeTests
	{
		[Theory]
		[InlineData(500, true, "500B")]
		[InlineData(1536, true, "1.5KB")]
		[InlineData(5L * 1024 * 1024, true, "5.0MB")]
		[InlineData(3L * 1024 * 1024 * 1024, true, "3.0GB")]
		[InlineData(1536, false, "1.5")]
		public void FormatsInTheUnitThatFits(long size, bool withUnit, string expected)
		{
			// 1536 is at least 1024 but below 1048576, so the unit is KB and 1536/1024 prints
			// "1.5"; 500 stays in bytes with no decimal.
			Assert.Equal(expected, new GetFileSize().GetFormatSizeString(size, withUnit));
		}

		[Fact]
		public void SentSizeTakesTheUnitOfTheTotal()
		{
			GetFileSize getFileSize = new GetFileSize();
			// The 2097152-byte total picks MB, so 524288 sent bytes print as 524288/1048576,
			// "0.5".
			Assert.Equal("0.5", getFileSize.GetFormatUnitSizeString(512 * 1024, getFileSize.GetFormatUnitString(2 * 1024 * 1024)));
		}
	}

	/// Runs TransmitDoc.exe and the phone app's stand-in as processes under the test's X display,
	/// reads what the program prints and clicks its windows with xdotool.
	public class TransmitTests : IDisposable
	{
		/// <summary>
		/// A new random folder per test keeps one test's phone files out of another's.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly string phone;
		readonly string doc;
		readonly string received;
		/// <summary>
		/// 3000000 random bytes from seed 1, so a byte-for-byte compare catches a truncated or
		/// reordered upload.
		/// </summary>
		readonly byte[] content = new byte[3000000];
		readonly List<Process> processes = new List<Process>();
		readonly StringBuilder output = new StringBuilder();
		/// <summary>
		/// Set by Phone so a test can kill the phone during an upload.
		/// </summary>
		Process stub;

		public TransmitTests()
		{
			phone = Directory.CreateDirectory(Path.Combine(dir, "phone")).FullName;
			doc = Path.Combine(dir, "doc.bin");
			received = Path.Combine(phone, "doc.bin");
			new Random(1).NextBytes(content);
			File.WriteAllBytes(doc, content);
		}

		public void Dispose()
		{
			foreach (Process process in processes){
				// Waiting after Kill lets Directory.Delete run once the processes have exited.
				if (!process.HasExited) process.Kill();
				process.WaitForExit();
			}
			Directory.Delete(dir, true);
		}

		Process Start(string exe, string args, StringBuilder log)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			Process process = Process.Start(info);
			// The handler runs on another thread while the test reads the builder, hence the lock.
			process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			processes.Add(process);
			return process;
		}

		void Phone(long capacity = 1L << 40, string version = "1.0")
		{
			StringBuilder log = new StringBuilder();
			stub = Start("PhoneStub.exe", "\"" + phone + "\" " + capacity + " " + version, log);
			// The phone prints "listening" only after its listener has started, so requests sent
			// after this are answered.
			Until(() => { lock (log) return log.ToString().Contains("listening"); });
		}

		/// On a busy machine Mono now and then fails to open the display and exits: then it is started again.
		Process Transmit(string del = "")
		{
			for (int attempt = 0; ; attempt++){
				Process app = Start("TransmitDoc.exe", "-f \"" + doc + "\" -ip 127.0.0.1 -x 400 -y 300" + del, output);
				Until(() => Printed("argv.Length") || app.HasExited);
				// After the tenth attempt the process is returned even if it has exited, and the
				// test's own waits then time out.
				if (Printed("argv.Length") || attempt == 9) return app;
			}
		}

		bool Printed(string text)
		{
			lock (output) return output.ToString().Contains(text);
		}

		static void Until(Func<bool> condition)
		{
			// Polls every 100 ms and throws after 30 seconds.
			for (DateTime end = DateTime.Now.AddSeconds(30); !condition(); Thread.Sleep(100)){
				if (DateTime.Now > end) throw new TimeoutException();
			}
		}

		static string Run(string file, string args)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process process = Process.Start(info)){
				string text = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return text;
			}
		}

		/// The window of that name in xwininfo's tree: group 1 its id, then width, height, x and y.
		static Match Window(string name)
		{
			Match match = null;
			// Re-reads the whole window tree on every poll until a window with exactly this title
			// appears.
			Until(() => (match = Regex.Match(Run("xwininfo", "-root -tree"), "(0x[0-9a-f]+) \"" + Regex.Escape(name) + "\": \\(.*?\\)\\s+(\\d+)x(\\d+)\\+(-?\\d+)\\+(-?\\d+)")).Success);
			return match;
		}

		static void Click(string name)
		{
			// Buttons are windows titled with their text, so clicking 5 px inside the window
			// presses the button.
			Run("xdotool", "mousemove --window " + Window(name).Groups[1].Value + " 5 5 click 1");
		}

		/// A transfer of 300 MB, once its first bytes are sent.
		Process BigUpload()
		{
			// Extends the file to 314572800 bytes so the upload lasts long enough to interrupt;
			// the added bytes read as zeros.
			using (FileStream file = File.OpenWrite(doc)) file.SetLength(300L << 20);
			Phone();
			Process app = Transmit();
			Until(() => Printed("GetTransmitDataSize"));
			return app;
		}

		[Fact]
		public void StartOpensTheWindowCentredOnThePoint()
		{
			Transmit();
			/// the error box opens after Load has moved the window
			Window("転送エラー");
			Match window = Window("転送中");
			// x plus half the width is the window's centre, which must lie within 20 px of 400.
			Assert.InRange(int.Parse(window.Groups[4].Value) + int.Parse(window.Groups[2].Value) / 2, 380, 420);
			Assert.InRange(int.Parse(window.Groups[5].Value) + int.Parse(window.Groups[3].Value) / 2, 280, 320);
			Assert.True(Printed("-f " + doc + " -ip 127.0.0.1 -x 400 -y 300"));
			Assert.True(Printed("parentPotision: (400, 300)"));
		}

		[Fact]
		public void TransferSendsTheFileWholeAndCloses()
		{
			Phone();
			Process app = Transmit();
			// 3000000 bytes is 2.86 MB, printed as "2.9", so this title means sent equals total.
			Window("2.9/2.9MB (100%) ");
			Window("転送完了");
			Assert.Equal(content, File.ReadAllBytes(received));
			Assert.True(Printed("GetDataSize - 転送容量: 3000000 byte"));
			// Without DEL, the local file stays.
			Assert.True(File.Exists(doc));
			Click("OK");
			Assert.True(app.WaitForExit(10000));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SameNameOnThePhoneAsksToOverwrite(bool overwrite)
		{
			File.WriteAllText(received, "old");
			Phone();
			Process app = Transmit();
			Click(overwrite ? "上書き" : "キャンセル");
			if (overwrite){
				Window("転送完了");
				Assert.Equal(content, File.ReadAllBytes(received));
			}else{
				Assert.True(app.WaitForExit(10000));
				Assert.Equal("old", File.ReadAllText(received));
			}
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		[InlineData(4)]
		[InlineData(5)]
		[InlineData(6)]
		[InlineData(7)]
		[InlineData(8)]
		public void EachRefusalShowsItsMessageAndCloses(int code)
		{
			TcpClient upload = null;
			if (code == 2) File.Delete(doc);
			// 1000 existing files make count+1 = 1001, which gives code 3.
			if (code == 3) for (int i = 0; i < 1000; i++) File.WriteAllText(Path.Combine(phone, i + ".txt"), "");
			// 2147483649 bytes, one more than MaxFileSize, gives code 4.
			if (code == 4) using (FileStream file = File.OpenWrite(doc)) file.SetLength((2L << 30) + 1);
			// A directory at the target path makes the phone's File.Create fail, so the phone
			// answers the PUT with 500, which gives code 6.
			if (code == 6) Directory.CreateDirectory(received);
			// No phone at all gives code 1, a capacity one byte short gives code 5, and version
			// 0.9 gives code 8.
			if (code != 1) Phone(code == 5 ? content.Length - 1 : 1L << 40, code == 8 ? "0.9" : "1.0");
			if (code == 7){
				/// another upload that the phone is still receiving
				upload = new TcpClient("127.0.0.1", 8080);
				// Content-Length 10 with only one body byte keeps the phone receiving, so it
				// answers the info request with 409, which gives code 7.
				byte[] request = Encoding.ASCII.GetBytes("PUT /files/other HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 10\r\n\r\nx");
				upload.GetStream().Write(request, 0, request.Length);
				Thread.Sleep(1000);
			}
			Process app = Transmit();
			Until(() => Printed("エラー番号: " + code));
			Window("転送エラー");
			Click(code == 1 ? "Cancel" : "OK");
			Assert.True(app.WaitForExit(10000));
			// Keeps the client reachable, so its connection stays open until the test ends.
			GC.KeepAlive(upload);
		}

		[Fact]
		public void RetryAfterConnectFailureSends()
		{
			Process app = Transmit();
			Window("転送エラー");
			// The phone starts only after the first connection has failed, so Retry finds it.
			Phone();
			Click("Retry");
			Window("転送完了");
			Assert.Equal(content, File.ReadAllBytes(received));
			Click("OK");
			Assert.True(app.WaitForExit(10000));
		}

		[Fact]
		public void DroppedConnectionShowsEDT009()
		{
			Process app = BigUpload();
			// Killing the phone during the PUT leaves no response, which gives code 9.
			stub.Kill();
			Until(() => Printed("エラー番号: 9"));
			Click("Cancel");
			Assert.True(app.WaitForExit(10000));
		}

		[Fact]
		public void CancelStopsTheUploadWithoutError()
		{
			Process app = BigUpload();
			Click("中止");
			Assert.True(app.WaitForExit(10000));
			Assert.False(Printed("エラー番号"));
			// The aborted upload leaves a shorter file on the phone.
			Assert.True(new FileInfo(received).Length < 300L << 20);
		}

		[Fact]
		public void DelDeletesTheLocalFileAfterTheTransfer()
		{
			Phone();
			Transmit(" DEL");
			Window("転送完了");
			Assert.False(File.Exists(doc));
			Assert.Equal(content, File.ReadAllBytes(received));
		}
	}
}
