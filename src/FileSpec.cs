using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TARS_Config
{
	/// <summary>
	/// Describes a file which is needed to run the simulation
	/// </summary>
	public class FileSpec
	{
		protected string name;
		protected string md5;
		protected string relPathRoot;	//Relative path to the root of where the files should be stored
		protected string description;
		protected AssemblyType asm;

		public FileSpec()
		{}

		/// <summary>
		/// Generate a FileSpec from the given file in the file system
		/// </summary>
		public FileSpec(string path)
		{
			// Only name and md5 are set here. Description, path and asm stay null or default until
			// setValues.
			name = System.IO.Path.GetFileName(path);
			md5 = computeHash(path);
		}

		public FileSpec(string name, string description, string relPathRoot, AssemblyType asm, string md5)
		{
			this.name = name;
			this.md5 = md5;
			this.description = description;
			this.relPathRoot = relPathRoot;
			this.asm = asm;
		}

		public void setValues(string description, string relPathRoot, AssemblyType asm)
		{
			this.description = description;
			this.relPathRoot = relPathRoot;
			this.asm = asm;
		}

		public bool match(string path)
		{
			MatchStatus status = MatchStatus.fileIncorrect;
			return match(path, ref status);
		}

		public virtual bool match(string path, ref MatchStatus status)
		{
			string md5;
			bool match = false;

			try
			{
				md5 = computeHash(path);
				// Ordinal, case-sensitive compare. Stored hashes must be the lower-case hex that
				// bytesToHex produces.
				if(md5 == this.md5)
				{
					match = true;
					status = MatchStatus.OK;
				}
				else
				{
					status = MatchStatus.fileIncorrect;
				}
			}
			catch(Exception ex)
			{
				if (ex.GetType() == typeof(System.IO.FileNotFoundException))
				{
					status = MatchStatus.fileNotFound;
				}
			}
			return match;
		}

		public string getMD5()
		{
			return md5;
		}

		public string getName()
		{
			return name;
		}

		public string getRelPath()
		{
			return relPathRoot;
		}

        public string getDescription()
        {
            return description;
        }

		public AssemblyType getASM()
		{
			return asm;
		}

		private string computeHash(string path)
		{
			FileStream fs = null;
			byte [] hash;
			MD5CryptoServiceProvider md5;
			
			try
			{
				fs = new FileStream(path, FileMode.Open, FileAccess.Read);
				md5 = new MD5CryptoServiceProvider();
				hash = md5.ComputeHash(fs);
				fs.Close();
			}
			catch (FileNotFoundException)
			{
				// A missing file is left to the caller, which reports it as not found.
				throw;
			}
			catch
			{
				// On any other open or read failure the hash becomes one zero byte, "00". That can
				// never equal a 32-character MD5 string, so the file counts as not matching.
				if (fs != null)
				{
					fs.Close();
				}
				hash = new byte[1];
			}

			return bytesToHex(hash);
		}

		// convert bin to hex string
		private string bytesToHex(byte[] arr)
		{
			StringBuilder sb = new StringBuilder(arr.Length * 2);
			for (int i=0; i < arr.Length; i++)
			{
				sb.Append(arr[i].ToString("X2"));
			}
			// 16 MD5 bytes give 32 lower-case hex characters.
			return sb.ToString().ToLower();
		}
	}
}
