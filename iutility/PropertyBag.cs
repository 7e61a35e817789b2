/*
 * Reads an XML file into a flat string map and copies matching entries into the public static
 * fields of a given object's type. Load parses the file and walks the element tree recursively.
 * Keys are built from element paths joined by underscores plus attribute names. It then assigns
 * each int, double, string or bool static field whose name matches a non-empty key. The map is not
 * emptied between Load calls, so Get and GetInt see everything loaded until Clear.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;

namespace iutility
{
	public class PropertyBag
	{
		private DataMap dm	= new DataMap();

		public string Get(string sKey)
		{
			return(dm.GetStrParam(sKey));
		}

		public int GetInt(string sKey)
		{
			return(dm.GetIntParam(sKey));
		}

		public void Clear()
		{
			if(dm != null)
			{
				dm.Clear();
			}
		}

		public void Load(object oTo, string sFilePath)
		{
			FileStream	fs	= null;

			try
			{
				XmlDocument doc	= new XmlDocument();
				// Without a resolver the parser does not fetch external DTDs or entities.
				doc.XmlResolver	= null;

				fs	= new FileStream(sFilePath, FileMode.Open, FileAccess.Read);

				doc.Load(fs);

				fs.Close();

				LoadToDataMap(doc);

				SetToProperty(oTo);
			}
			catch (FileNotFoundException e)
			{
				throw new SystemException("HTWPCE002", e);
			}
			catch (XmlException e)
			{
				throw new SystemException("HTWPCE003", e);
			}
			catch (Exception e)
			{
				throw new SystemException("HTWPCE001", e);
			}
			finally
			{
				if(fs != null)
				{
					fs.Close();
				}
			}
		}

		private void LoadToDataMap(XmlDocument doc)
		{
			LoadToDataMap(doc.DocumentElement, "");
		}

		private void LoadToDataMap(XmlNode n, string sParent)
		{
			XmlAttributeCollection	attr	= n.Attributes;

			if(attr != null)
			{
				foreach(XmlAttribute a in attr)
				{
					LoadToDataMap(sParent + a.Name, a.Value);
					
					// An attribute ending in "env" is also keyed by its value followed by its
					// name, so ENV="PROD" adds "PRODENV" mapped to "PROD".
					if(a.Name.ToLower().EndsWith(@"env"))
					{
						LoadToDataMap(a.Value + a.Name, a.Value);
					}

					if(a.Name.ToLower().EndsWith(@"value") && n.Attributes[@"ENV"] != null)
					{
						// Also keys the value by the ENV attribute of the same element, if it has one.
						LoadToDataMap(n.Attributes[@"ENV"].Value + @"VALUE", a.Value);
					}
				}
			}

			foreach(XmlNode child in n.ChildNodes)
			{
				if(child.NodeType.Equals(XmlNodeType.Comment))
				{
					continue;
				}
				else if(child.NodeType.Equals(XmlNodeType.Text) || child.NodeType.Equals(XmlNodeType.CDATA))
				{
					LoadToDataMap(sParent, child.InnerText);
				}
				else
				{
					// Children of the root take just their own name, and deeper ones prefix the
					// parent key, so <db><host> yields "db_host".
					if(sParent.Length == 0)
					{
						LoadToDataMap(child, child.Name);
					}
					else
					{
						LoadToDataMap(child, sParent + @"_" + child.Name);
					}
				}
			}
		}

		private void LoadToDataMap(string sName, string sValue)
		{
			// The first value seen for a key in document order is kept and later duplicates are
			// ignored.
			if(dm.GetParam(sName) == null)
			{
				dm.SetParam(sName, sValue);
			}
		}

		private void SetToProperty(object to)
		{
			Type			t		= to.GetType();
			// The Type passed as the SetValue target is ignored because only static fields are
			// read.
			FieldInfo[]		fis		= t.GetFields(BindingFlags.Public | BindingFlags.Static);

			for(int j=0;j<fis.Length;j++)
			{
				if(fis[j].FieldType == typeof(double))
				{
					if(!dm.IsEmpty(fis[j].Name)) fis[j].SetValue(t, dm.GetDoubleParam(fis[j].Name));
				}

				if(fis[j].FieldType == typeof(int))
				{
					if(!dm.IsEmpty(fis[j].Name)) fis[j].SetValue(t, dm.GetIntParam(fis[j].Name));
				}
				else if(fis[j].FieldType == typeof(string))
				{
					if(!dm.IsEmpty(fis[j].Name)) fis[j].SetValue(t, dm.GetStrParam(fis[j].Name));
				}
				else if(fis[j].FieldType == typeof(bool))
				{
					if(!dm.IsEmpty(fis[j].Name))
					{
						// The field becomes true only when the stored text equals
						// Constants.FLG_ON, and false for any other text.
						if(Constants.FLG_ON.Equals(dm.GetStrParam(fis[j].Name)))
						{
							fis[j].SetValue(t, true);
						}
						else
						{
							fis[j].SetValue(t, false);
						}
					}
				}
			}
		}

	}
}
