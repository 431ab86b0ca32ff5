/*
 * Uploads one local file to a phone app over HTTP and reports the outcome through the Transmit
 * window. GetParameter calls GetPhoneInfo, which runs Send and shows any non-zero error number;
 * the window is then closed unless transmitEnable is false. Send checks the local file, reads the
 * phone's JSON from GET info?name=, and refuses on version, file count or free space, or asks
 * before overwriting. It then streams the file with PUT files/<name> in 64 KB chunks, reporting
 * progress after each. The request field always holds the current request, so EndDisConnection can
 * abort either step.
 */
#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

#endregion


namespace TransmitDoc
{
	/// <summary>
	/// スマートフォンのアプリへのファイル転送 (HTTP)
	/// </summary>
	public class Connection
	{
		/// スマートフォン側のアプリのポートとバージョン
		private const int Port = 8080;
		/// <summary>
		/// Must equal the version the phone reports, or Send returns 8.
		/// </summary>
		private const string Version = "1.0";
		/// <summary>
		/// Counts the new file too: a phone that reports count 1000 gets 1001 &gt; 1000, so Send
		/// returns 3.
		/// </summary>
		private const int MaxFileCount = 1000;
		/// <summary>
		/// 2147483648 bytes; a file one byte larger returns 4 before any connection is made.
		/// </summary>
		private const long MaxFileSize = 2L * 1024 * 1024 * 1024;

		public string FilePath;
		public string IPAddress;
		/// <summary>
		/// Only checked against null: any non-null value makes Send delete the local file after a
		/// successful transfer.
		/// </summary>
		public string DEL;
		public Transmit transmit;
		/// <summary>
		/// When false, GetPhoneInfo shows no error and GetParameter skips TransmitClose.
		/// </summary>
		public bool transmitEnable = true;
		/// <summary>
		/// Replaced by the PUT request after the info request, so EndDisConnection aborts whichever
		/// one is running.
		/// </summary>
		private HttpWebRequest request;

		/// <summary>
		/// Member names must match the JSON keys the phone sends, because the serializer maps them
		/// by name.
		/// </summary>
		[DataContract]
		private class PhoneInfo
		{
			[DataMember] public string version;
			[DataMember] public long freeSize;
			[DataMember] public int count;
			[DataMember] public bool exists;
		}

		/// <summary>
		/// 転送ファイルの確認から転送完了までの処理 (ワーカースレッド)
		/// </summary>
		public void GetParameter()
		{
			// Only the file name, without its directory, goes to the phone.
			GetPhoneInfo(Path.GetFileName(FilePath));
			/// 中止ボタンではウィンドウは既に閉じられている
			if (transmitEnable) transmit.TransmitClose();
		}

		/// <summary>
		/// 転送ファイルとスマートフォンの情報を確認し、ファイルを転送
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		public void GetPhoneInfo(string fileName)
		{
			int error = Send(fileName);
			/// 中止ボタンによる切断ではエラーを表示しない
			if (error == 0 || !transmitEnable) return;
			Console.WriteLine("GetPhoneInfo - エラー番号: {0}", error);
			transmit.ShowErrorMessage(error, fileName);
		}

		/// <returns>エラー番号 (0: エラーなし)</returns>
		private int Send(string fileName)
		{
			// A missing local file returns 2 before any connection is made.
			if (!File.Exists(FilePath)) return 2;
			long fileSize = new FileInfo(FilePath).Length;
			if (fileSize > MaxFileSize) return 4;
			/// 応答がないときのエラー番号 (接続できない: 1, 転送中の切断: 9)
			int error = 1;
			try{
				transmit.SetText("スマートフォンの情報を取得しています");
				PhoneInfo info;
				// Escaping keeps characters such as spaces or & inside the name value.
				request = (HttpWebRequest)WebRequest.Create(GetUrl("info?name=" + Uri.EscapeDataString(fileName)));
				using (WebResponse response = request.GetResponse()){
					info = (PhoneInfo)new DataContractJsonSerializer(typeof(PhoneInfo)).ReadObject(response.GetResponseStream());
				}
				if (info.version != Version) return 8;
				if (info.count + 1 > MaxFileCount) return 3;
				if (fileSize > info.freeSize) return 5;
				if (info.exists){
					TransmitDuplication transmitDup = new TransmitDuplication();
					transmit.TransmitDuplicationShow(transmitDup);
					// Declining the overwrite returns 0, so no error box appears and the window
					// still closes.
					if (transmitDup.DialogResult != DialogResult.OK) return 0;
				}

				transmit.SetText("ファイルを転送しています: " + fileName);
				// From here, an error with no response means the connection dropped during the
				// upload, so it maps to 9 instead of 1.
				error = 9;
				request = (HttpWebRequest)WebRequest.Create(GetUrl("files/" + Uri.EscapeDataString(fileName)));
				request.Method = "PUT";
				// A fixed ContentLength with buffering off streams the body without holding the
				// file in memory, so the bytes written must total fileSize exactly.
				request.ContentLength = fileSize;
				request.AllowWriteStreamBuffering = false;
				transmit.GetDataSize(fileSize);
				using (FileStream file = File.OpenRead(FilePath))
				using (Stream body = request.GetRequestStream()){
					byte[] buffer = new byte[64 * 1024];
					long sent = 0;
					int read;
					while ((read = file.Read(buffer, 0, buffer.Length)) > 0){
						body.Write(buffer, 0, read);
						sent += read;
						// A 3000000-byte file takes 46 reads of up to 65536 bytes, so it gives 46
						// progress calls.
						transmit.GetTransmitDataSize(sent);
					}
				}
				// An error status from the phone throws WebException here and is mapped in the
				// catch.
				request.GetResponse().Close();
			}catch(Exception e){
				Console.WriteLine("GetPhoneInfo - {0}", e.Message);
				HttpWebResponse response = e is WebException ? (HttpWebResponse)((WebException)e).Response : null;
				// With no response, WebException or IOException return the current code (1 before
				// the upload, 9 during it), and any other exception returns 20.
				if (response == null) return e is WebException || e is IOException ? error : 20;
				if (response.StatusCode == HttpStatusCode.Conflict) return 7;
				// 409 gives 7 at either step; 500 gives 6 only during the upload; every other
				// status gives 20.
				return response.StatusCode == HttpStatusCode.InternalServerError && error == 9 ? 6 : 20;
			}
			// Reached only after the phone accepted the file.
			if (DEL != null) File.Delete(FilePath);
			transmit.ShowExitMessage();
			return 0;
		}

		/// <summary>
		/// 転送中の通信を中断
		/// </summary>
		public void EndDisConnection()
		{
			// Null until Send creates the first request.
			if (request != null) request.Abort();
		}

		private string GetUrl(string path)
		{
			return "http://" + IPAddress + ":" + Port + "/" + path;
		}
	}
}
