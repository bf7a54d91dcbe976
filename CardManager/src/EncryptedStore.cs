/*
 * Saves objects as encrypted JSON in files through FileStoreOld, with the device serial number
 * passed to Crypto as the key. GetAccount reads, decrypts and deserializes. SaveAccount
 * serializes, encrypts and writes. DeleteFileStore removes the file. Each method does its work
 * inside Task.Run and turns any exception into a null or false result.
 */
using System;
using System.Threading.Tasks;
using CardManager.Extensions;
using CardManager.Security;
using CardManager.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZXing;

namespace CardManager
{
	public class EncryptedStore
	{
		static string serialNumber;
		public static string SerialNumber
		{
			get
			{
				if (serialNumber == null)
				{
					// The serial number is fetched once and then cached; .Result blocks the
					// calling thread until GetSerialNumber completes.
					serialNumber = SystemServices.GetSerialNumber().Result;
				}
				return serialNumber;
			}
		}

		public static async Task<T> GetAccount<T>(string fileName) where T : class, new()
		{
			try
			{
				return await Task.Run(() =>
				{

					var encryptedAccount = FileStoreOld.Get(fileName);
					string decData;
					using (var crypto = new Crypto())
					{
						decData = crypto.DecryptString(encryptedAccount, SerialNumber);
					}
					return JsonConvert.DeserializeObject<T>(decData);

				}).ConfigureAwait(true);
			}
			catch (Exception)
			{
			}
			// Null covers a missing file as well as a failed decryption or parse, and unlike the
			// other two methods this one logs nothing.
			return null;
		}

		public static async Task<bool> SaveAccount<T>(string fileName, T obj) where T : class, new()
		{
			try
			{
				return await Task.Run(() =>
				{
					var jsonObj = JsonConvert.SerializeObject(obj);
					string encData;
					using (var crypto = new Crypto())
					{
						encData = crypto.EncryptString(jsonObj, SerialNumber);
					}
					FileStoreOld.Save(fileName, encData);
					return true;

				}).ConfigureAwait(true);
			}
			catch (Exception ex)
			{
				// The log call is started and not awaited, so the false result returns at once.
				Database.DbManager.Instance.LogAsync(ex, false).Forget();
			}
			return false;
		}

		public static async Task<bool> DeleteFileStore(string fileName)
		{
			try
			{
				return await Task.Run(() =>
				{
					FileStoreOld.Delete(fileName);
					return true;
				}).ConfigureAwait(true);
			}
			catch (Exception ex)
			{
				Database.DbManager.Instance.LogAsync(ex, false).Forget();
			}
			return false;
		}
	}


}
