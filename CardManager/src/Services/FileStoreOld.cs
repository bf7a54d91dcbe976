/*
 * Reads, writes and deletes named text files in the application's isolated storage, either as raw
 * strings or as objects serialized with Newtonsoft.Json. GetAsync and SaveAsync do the file work
 * on a thread-pool task and, like Delete, hold the shared _object lock so those three calls do not
 * overlap on the store. The synchronous Get and Save do not take that lock. Every method except
 * Delete swallows its failures: reads return null and writes return false, so callers cannot tell
 * a missing file from an unreadable or invalid one.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Threading.Tasks;
using CardManager.Models;
using Newtonsoft.Json;

namespace CardManager.Services
{
	internal class FileStoreOld
	{
		/// <summary>
		/// Returns the whole file as text, or null when the file does not exist or opening or
		/// reading it throws.
		/// </summary>
		public static string Get(string contentName)
		{
			try
			{
				using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
				{
					if (file.FileExists(contentName))
					{
						try
						{
							using (IsolatedStorageFileStream stream = file.OpenFile(contentName, FileMode.Open))
							{
								using (StreamReader reader = new StreamReader(stream))
								{
									string xml = reader.ReadToEnd();
									reader.Close();
									return xml;
								}
							}
						}catch
						{
							return null;
						}

					}
					else
					{
						return null;
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

        /// <summary>
        /// Lock shared by GetAsync, SaveAsync and Delete to serialize their access to the store
        /// within this process.
        /// </summary>
        private static readonly object _object = new object();

        /// <summary>
        /// The lock is taken inside the Task.Run delegate and never held across an await, which a
        /// lock statement would not allow. Deserialization runs inside the inner try, so malformed
        /// JSON yields null just as a missing file does.
        /// </summary>
        public static async Task<T> GetAsync<T>(string contentName) where T : class
        {
            var result = await Task.Run(() =>
            {
                try
                {
                    lock (_object)
                    {
                        using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (file.FileExists(contentName))
                            {
                                try
                                {
                                    using (IsolatedStorageFileStream stream = file.OpenFile(contentName, FileMode.Open))
                                    {
                                        using (StreamReader reader = new StreamReader(stream))
                                        {
                                            string json = reader.ReadToEnd();
                                            reader.Close();

                                            return JsonConvert.DeserializeObject<T>(json); ;
                                        }
                                    }

                                }
                                catch
                                {
                                    return (T)null;
                                }
                            }
                            else
                            {
                                return (T)null;
                            }
                        }

                    }
                }
                catch (Exception)
                {
                    return (T)null;
                }
            });
            return result;
        }
               
		/// <summary>
		/// Has no try/catch, so storage errors reach the caller; a file that does not exist is
		/// simply skipped.
		/// </summary>
		public static void Delete(string contentName)
		{
            lock (_object)
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(contentName))
                    {
                        file.DeleteFile(contentName);
                    }
                }
            }
		}
		/// <summary>
		/// FileMode.Create truncates an existing file, so the previous content is replaced rather
		/// than appended to. Returns false on any exception.
		/// </summary>
		public static bool Save(string contentName, string obj)
		{
			try
			{
				using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
				{
					using (IsolatedStorageFileStream stream = file.OpenFile(contentName, FileMode.Create))
					{
						using (StreamWriter writer = new StreamWriter(stream))
						{
							writer.Write(obj);
							writer.Flush();
							writer.Close();
						}
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

        /// <summary>
        /// obj is serialized by its runtime type before the file is opened. A serialization failure
        /// therefore returns false without truncating the existing file.
        /// </summary>
        public static async Task<bool> SaveAsync<T>(string contentName, object obj)
        {
            var success = await Task.Run(() =>
            {
                try
                {
                    lock (_object)
                    {
                        using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            string objString = JsonConvert.SerializeObject(obj);

                            using (IsolatedStorageFileStream stream = file.OpenFile(contentName, FileMode.Create))
                            {
                                using (StreamWriter writer = new StreamWriter(stream))
                                {
                                    writer.Write(objString);
                                    writer.Flush();
                                    writer.Close();
                                }
                            }
                        }
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            });
            return success;
        }
	}
}
