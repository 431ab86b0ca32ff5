#region Using Directives

using System;

#endregion


namespace TransmitDoc
{
	/// <summary>
	/// ファイルサイズの表示用文字列 (B, KB, MB, GB)
	/// </summary>
	public class GetFileSize
	{
		private static readonly string[] units = { "B", "KB", "MB", "GB" };

		/// <summary>
		/// サイズに合う単位の取得
		/// </summary>
		/// <param name="size">サイズ (byte)</param>
		public string GetFormatUnitString(long size)
		{
			int i = 0;
			while (i < units.Length - 1 && size >= Math.Pow(1024, i + 1)){
				i++;
			}
			return units[i];
		}

		/// <summary>
		/// 指定した単位でのサイズ (単位なし)
		/// </summary>
		/// <param name="size">サイズ (byte)</param>
		/// <param name="unit">単位</param>
		public string GetFormatUnitSizeString(long size, string unit)
		{
			int i = Array.IndexOf(units, unit);
			if (i == 0) return size.ToString();
			return (size / Math.Pow(1024, i)).ToString("0.0");
		}

		/// <summary>
		/// サイズに合う単位でのサイズ
		/// </summary>
		/// <param name="size">サイズ (byte)</param>
		/// <param name="withUnit">単位を付けるか</param>
		public string GetFormatSizeString(long size, bool withUnit)
		{
			string unit = GetFormatUnitString(size);
			return GetFormatUnitSizeString(size, unit) + (withUnit ? unit : "");
		}
	}
}
