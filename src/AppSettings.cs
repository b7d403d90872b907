/*
 * Keeps dialog size and location plus a list of Conduits as XML in the user's roaming
 * application-data folder. The file sits under subfolders named from the executing assembly's
 * company and product attributes and its file version, so each build version reads and writes its
 * own file. SaveSettings serializes the whole instance, while LoadSettings deserializes into a
 * second instance and copies its values onto this one. Errors in either are logged through
 * Program.LogEx and not rethrown. ApplicationFolders derives the executable folder and its
 * Resources subfolder from an assigned assembly path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace PlaceBlockGroup
{
	#region AppSettings
	[Serializable, XmlRoot("AppSettings")]
	public class AppSettings
	{
		/// <summary>
		/// Serialized as a ConduitPayItemHistory element with one Conduit child per entry; the
		/// initializer keeps the list non-null when no file is loaded.
		/// </summary>
		[XmlArray("ConduitPayItemHistory"), XmlArrayItem("Conduit")]
		public List<Conduits> ConduitPayItemHistory { get; set; } = new List<Conduits>();

		#region Conduit Info
		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create instances.
		/// </summary>
		public AppSettings() { }

		/// <summary>
		/// These defaults stay in effect when LoadSettings finds no file.
		/// </summary>
		public double PayItemDialogWidth { get; set; } = 400;
		public double PayItemDialogHeight { get; set; } = 500;
		public double PayItemDialogLocation { get; set; }

		#endregion

		#region Save Load Methods

		private string CompanyName
		{
			get
			{
				string _company = "Renvoto";
				// When the assembly carries no company attribute, the literal above is used.
				AssemblyCompanyAttribute _attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false).OfType<AssemblyCompanyAttribute>().FirstOrDefault();
				if (_attribute != null)
				{
					_company = _attribute.Company;
				}
				return _company;
			}
		}

		private string ProductName
		{
			get
			{
				string _Product = "FDC";
				AssemblyProductAttribute _attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false).OfType<AssemblyProductAttribute>().FirstOrDefault();
				if (_attribute != null) { _Product = _attribute.Product; }
				return _Product;
			}
		}

		public string VersionName
		{
			get
			{
				return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			}
		}

		public void SaveSettings()
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(AppSettings));
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// An empty prefix and namespace keep the xsi and xsd declarations off the root
				// element.
				ns.Add("", "");

				string AppDataPathAndFolder = Path.Combine(AppDataFolderPath, CompanyName, ProductName, VersionName);
				if (!Directory.Exists(AppDataPathAndFolder)) Directory.CreateDirectory(AppDataPathAndFolder);

				// Passing false overwrites any existing file instead of appending to it.
				using (StreamWriter strWrt = new StreamWriter($@"{AppDataPathAndFolder}\{ProductName}.config", false))
				{
					serializer.Serialize(strWrt, this, ns);
					strWrt.Close();
				}
			}
			catch (Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		private string AppDataFolderPath
		{
			get
			{
				return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
			}
		}

		public void LoadSettings()
		{
			try
			{
				// Must build the same path as SaveSettings, or the saved file is never found.
				string AppDataPathAndFolder = Path.Combine(AppDataFolderPath, CompanyName, ProductName, VersionName);
				string configPath = $@"{AppDataPathAndFolder}\{ProductName}.config";
				if (File.Exists(configPath))
				{
					XmlSerializer Serializer = new XmlSerializer(typeof(AppSettings));
					// The serializer only returns a new object, so each persisted property is
					// copied across by hand; a property added to the class must also be added to
					// this list to survive a load.
					using (StreamReader strRdr = new StreamReader(configPath)) { AppSettings o = (AppSettings)Serializer.Deserialize(strRdr); strRdr.Close();

						PayItemDialogWidth = o.PayItemDialogWidth;
						PayItemDialogHeight = o.PayItemDialogHeight;
						PayItemDialogLocation = o.PayItemDialogLocation;
						ConduitPayItemHistory = o.ConduitPayItemHistory;
					}
				}
			}
			catch (Exception ex)
			{
				// Copying starts only after Deserialize returns, so a malformed file leaves every
				// current value unchanged.
				Program.LogEx(ex);
			}
		}

		#endregion
	}
	#endregion

	public class ApplicationFolders
	{
		#region Constructor

		public ApplicationFolders() { }

		#endregion

		public string AssemblyLocation { get; set; }

		#region Application Folders

			public string AppResources
			{
				get
				{
					return $@"{AppExecutable}\Resources";
				}
			}

			public string AppExecutable
			{
				get
				{
					// For an assembly at C:\App\Tool.dll this gives C:\App, and AppResources gives
					// C:\App\Resources; AssemblyLocation must be set before either is read.
					return Path.GetDirectoryName(AssemblyLocation);
				}
			}

		#endregion
	}
}
