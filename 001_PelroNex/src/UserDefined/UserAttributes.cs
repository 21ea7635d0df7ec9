using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PelroNex.Controls.WorldImageControls.StereoControls;
using PelroNex.Photogrammetry;
using Newtonsoft.Json;
using System.IO;
using NetTopologySuite.Geometries;

namespace PelroNex.UserDefined
{
	/// <summary>
	/// Class manages JSON stored in ProjectFolder. 
	/// </summary>
	internal class UserAttributes
	{
		public UserAttributes(string projectFolder)
		{
			ProjectFolder = projectFolder;
		}

		#region Private helper methods

		private string ProjectFolder
		{
			get
			{
				// Checked on every access, so deleting the folder later makes every file operation
				// throw.
				if (!Directory.Exists(_projectFolder))
				{
					throw new DirectoryNotFoundException("Directory ProjectFolder was not found or it was not set.");
				}
				return _projectFolder;
			}
			set { _projectFolder = value; }
		}

		private static string GetFormatedSerial(WorldStereoImagePoint p)
		{
			return p.SerialNumber.ToString().ToUpper();
		}

		private static void ThrowColumnNotFoundException(DesignerAttributeDefinition attr)
		{
			throw new Exception("Generated column " + attr.AttributeName + " not found in user attributes definitions");
		}

		/// <summary>
		/// Creates a string with system path to user_attributes.json in folder.
		///  </summary>
		/// <param name="folder">Folder given as a parameter</param>
		/// <returns></returns>
		private string CreateJsonFile(string folder)
		{
			return Path.Combine(folder, "user_attributes.json");
		}

		#endregion

		#region RootObject private functions

		private JsonRootObject RootObject
		{
			// The file is read once on first use; later changes to the file on disk are not seen.
			get
			{
				// this means object has not been initialized/set
				// now we need to create json file and read the information
				if (_rootObject == null) _rootObject = GetRootFromFile();
				return _rootObject;
			}
		}

		private JsonRootObject GetRootFromFile()
		{
			var ret = new JsonRootObject();
			var filePath = CreateJsonFile(ProjectFolder);

			// On a missing or unreadable file an empty root is used. A file that could not be read
			// is not written over (see WriteRootToFile), so its contents are kept.
			if (File.Exists(filePath))
			{
				try
				{
					var str = File.ReadAllText(filePath);
					// An empty file or one containing "null" deserialises to null and keeps the
					// empty root.
					ret = JsonConvert.DeserializeObject<JsonRootObject>(str) ?? ret;
				}
				catch (IOException e)
				{
					_rootReadFailed = true;
					MessageBox.Show("IO error in file: " + "\n" + filePath + "\n" + e.Message);
				}
				catch (JsonException e)
				{
					_rootReadFailed = true;
					MessageBox.Show("Parsing error in file: " + "\n" + filePath + "\n" + e.Message);
				}
				catch (Exception e)
				{
					_rootReadFailed = true;
					MessageBox.Show("Error in file : " + "\n" + filePath + "\n" + e.Message);	
				}
			}

			return ret;
		}

		#endregion

		/// <summary>
		/// Writes root data structure to file represented by current class. If there is a file before it
		/// will be overwritten.
		/// If folder is given as parameter then file is saved in given folder (can be used for copying
		/// user_attribute.json file in new project)
		/// </summary>
		/// <param name="folder">Folder to store file in (if empty it will be current project folder)</param>
		internal void WriteRootToFile(string folder = "")
		{
			// create filepath
			var jsnfile = string.IsNullOrEmpty(folder) ? CreateJsonFile(ProjectFolder) : CreateJsonFile(folder);

			try
			{
				var jsonstr = JsonConvert.SerializeObject(RootObject,
					Newtonsoft.Json.Formatting.Indented);

				// The empty root used for a file that could not be read is not saved in its place.
				if (_rootReadFailed) throw new IOException("The attributes file could not be read");

				// Any failure is reported in a message box and swallowed, so callers cannot tell
				// whether the save succeeded.
				File.WriteAllText(jsnfile, jsonstr);
			}
			catch
			{
				MessageBox.Show("Could not write to file: " + jsnfile);
			}
		}

		internal GeneratedDataColumn[] GetAttributesAsColumns()
		{
			var list = new List<GeneratedDataColumn>();
			// read json definition file and fill ret array of generatedData columns
			foreach (var attrdef in RootObject.AttributesDefinitions)
			{
				var attrname = attrdef.Key;
				// An unresolvable type name yields a null column type here.
				var attrtype = Type.GetType(attrdef.Value);
				list.Add(new GeneratedDataColumn(attrname, attrtype));
			}

			return list.ToArray();
		}

		internal List<DesignerAttributeDefinition> GetAttributes()
		{
			var ret = new List<DesignerAttributeDefinition>();
			// read json definition file and fill ret array of generatedData columns
			foreach (var attrdef in RootObject.AttributesDefinitions)
			{
				var attrname = attrdef.Key;
				var attrtype = Type.GetType(attrdef.Value);
				// Throws ArgumentException if the stored type name is unknown or unsupported.
				ret.Add(new DesignerAttributeDefinition(attrname, attrtype));
			}

			return ret;
		}

		#region Functions used to edit/modify the JSON file

		// ADD
		internal void ModifyRootObject_AddAttribute(DesignerAttributeDefinition attr)
		{
			// Names are compared case-insensitively, so "Height" and "height" count as the same
			// attribute.
			if (!ColumnExistsInDefinitions(attr))
			{

				string name = attr.AttributeName;
				string type = attr.AttributeType.ToString();

				// add new attribute definition 
				RootObject.AttributesDefinitions.Add(name, type);

				// added new column with empty values to all pair definitions
				RootObject.ValuesDefinitions.ForEach(vd => vd.AttributeValues.Add(name,""));
			}
		}

		// DELETE
		internal void ModifyRootObject_DeleteAttribute(DesignerAttributeDefinition attr)
		{
			string name = attr.AttributeName;
			// Values are only removed when the definition existed, keeping definitions and
			// per-point keys in step.
			if (RootObject.AttributesDefinitions.Remove(name))
				RootObject.ValuesDefinitions.ForEach(vd => vd.AttributeValues.Remove(name));
		}

		// REPLACE
		internal void ModifyRootObject_ReplaceAttribute(DesignerAttributeDefinition attrOld,
			DesignerAttributeDefinition attrNew)
		{
			var oldAttName = attrOld.AttributeName;
			var oldAttType = attrOld.AttributeType;

			var newAttName = attrNew.AttributeName;
			var newAttType = attrNew.AttributeType;

			// Only renaming is allowed; stored strings would not parse as a different type.
			if (oldAttType != newAttType)
				throw new Exception("Cannot replace attribute with different types," +
											string.Format("\nfound {0} replacement {1}", oldAttType, newAttType));

			// A new name taken by another definition would make Add throw after the old one is removed.
			if (!oldAttName.Equals(newAttName, StringComparison.OrdinalIgnoreCase) && RootObject.AttributesDefinitions.ContainsKey(newAttName))
				throw new Exception("Cannot replace attribute, " + newAttName + " already exists");

			// destroys current definition
			if (RootObject.AttributesDefinitions.Remove(oldAttName))
			{
				// sets new definitions
				RootObject.AttributesDefinitions.Add(newAttName, newAttType.ToString());

				foreach (var valuedef in RootObject.ValuesDefinitions)
				{
					string value;
					if (!valuedef.AttributeValues.TryGetValue(oldAttName, out value))
					{
						// does not exist -> ignore
					}

					else
					{
						valuedef.AttributeValues.Remove(oldAttName);
						valuedef.AttributeValues.Add(newAttName, value);
					}
					
				}
			}
		}

		// ADD
		internal void ModifyRootObject_AddValue(WorldStereoImagePoint p)
		{
			// Points are keyed by upper-cased serial, so each serial appears at most once.
			if (PointExistsInDefinitions(p)) return;

			// Add new value def
			var newvalue = new PointValueDefinitions
			{
				Gui = GetFormatedSerial(p),
				PointName = p.Name
			};

			// add all attribute definitions
			foreach (var attrdef in RootObject.AttributesDefinitions)
			{
				// Every point carries one key per attribute definition, starting empty.
				newvalue.AttributeValues.Add(attrdef.Key, string.Empty);
			}

			RootObject.ValuesDefinitions.Add(newvalue);
		}

		//DELETE
		internal void ModifyRootObject_DeleteValue(WorldStereoImagePoint p)
		{
			if (!PointExistsInDefinitions(p)) return;
			
			var sn = GetFormatedSerial(p);
			var vd = RootObject.ValuesDefinitions.First(vd1 => vd1.Gui.Equals(sn));
			RootObject.ValuesDefinitions.Remove(vd);
		}

		// UPDATE
		internal void ModifyRootObject_UpdateValue(object value, WorldStereoImagePoint p, DesignerAttributeDefinition attr)
		{
			// ThrowColumnNotFoundException always throws, so execution stops here for unknown
			// attributes.
			if (!ColumnExistsInDefinitions(attr)) ThrowColumnNotFoundException(attr);

			// if point does not exist in definitions -> add it
			if (!PointExistsInDefinitions(p)) ModifyRootObject_AddValue(p);

			// fetch and modify
			var vd = RootObject.ValuesDefinitions.First(vd1 => vd1.Gui.Equals(GetFormatedSerial(p)));
			if (vd.AttributeValues.ContainsKey(attr.AttributeName))
			{
				// Empty stored strings read back as DBNull through the parser.
				vd.AttributeValues[attr.AttributeName] = UserValuesParser.DataTableValueToString(value, attr.AttributeType);
			}
		}

		internal string GetUserDefinedValue(DesignerAttributeDefinition attr, WorldStereoImagePoint p)
		{
			if (!ColumnExistsInDefinitions(attr)) ThrowColumnNotFoundException(attr);

			var retval = string.Empty;

			var sn = GetFormatedSerial(p);
			var vd = RootObject.ValuesDefinitions.FirstOrDefault(vd1 => vd1.Gui.Equals(sn));

			// Returns empty when the point has no entry; TryGetValue also sets null when the key
			// is absent.
			if (vd != null) vd.AttributeValues.TryGetValue(attr.AttributeName, out retval);

			return retval;
		}
		#endregion

		internal bool PointExistsInDefinitions(WorldStereoImagePoint p)
		{
			var sn = GetFormatedSerial(p);
			return RootObject.ValuesDefinitions.Exists(vd => vd.Gui.Equals(sn));
		}

		internal bool ColumnExistsInDefinitions(DesignerAttributeDefinition attr)
		{
			return RootObject.AttributesDefinitions.ContainsKey(attr.AttributeName);
		}
		#region Json_serialization_objects

		private JsonRootObject _rootObject = null;

		private bool _rootReadFailed;

		private string _projectFolder;

		private class JsonRootObject
		{
			public JsonRootObject()
			{
				AttributesDefinitions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				ValuesDefinitions = new List<PointValueDefinitions>();
			}

			public Dictionary<string, string> AttributesDefinitions { get; set; }
			public List<PointValueDefinitions> ValuesDefinitions { get; set; }
		}

		private class PointValueDefinitions
		{
			[JsonIgnore]
			private string _gui;

			public PointValueDefinitions()
			{
				Gui = string.Empty;
				PointName = string.Empty;
				AttributeValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			}

			public string Gui
			{
				get
				{
					// Upper-casing on read makes comparisons with GetFormatedSerial match
					// regardless of stored case.
					if (_gui != null) return _gui.ToUpper();
					return string.Empty;
				}
				set { _gui = value; }
			}

			public string PointName { get; set; }
			public Dictionary<string, string> AttributeValues { get; set; }
		}

		#endregion
	}
}
