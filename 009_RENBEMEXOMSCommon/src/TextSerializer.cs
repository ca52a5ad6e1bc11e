/*
 * Turns delimited text into objects: each non-blank line is split on the separator characters, a
 * new instance of the given type is made with its parameterless constructor, and each property
 * carrying a ColumnUsageAttribute is filled from the column at its ColumnIndex. Deserialize
 * returns an ArrayList of the built objects, or null when the reader is null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for TextSerializer.
	/// </summary>
	public class TextSerializer
	{	
        private Type type;
		private ArrayList list;
		
		public Object Deserialize(TextReader textReader, Type type, string seperator)
		{
			if(textReader == null)
			{
				return null;
			}
			this.type = type;
			this.list = new ArrayList();
			string line;
			PropertyInfo[] props = type.GetProperties();

			while((line = textReader.ReadLine()) != null)
			{
				if(line.Trim() == string.Empty)
				{
					continue;
				}
				
				string[] columnValues = line.Split(seperator.ToCharArray());
				Object item = Activator.CreateInstance(type);

				foreach(PropertyInfo propInfo in props)
				{
					foreach(Attribute objAttribute in propInfo.GetCustomAttributes(true))
					{
						if(objAttribute is ColumnUsageAttribute)
						{
							ColumnUsageAttribute attribute = objAttribute as ColumnUsageAttribute;
							int colIndex = attribute.ColumnIndex;
							if(attribute.OptionalProperty != null && columnValues[colIndex].Trim() == string.Empty)
							{
								break;
							}
							// Strings are taken as they are; other types go through their static
							// Parse(string), so a column "12" becomes 12 for an int property.
							object propValue= propInfo.PropertyType == typeof(string) ? columnValues[colIndex] : propInfo.PropertyType.GetMethod("Parse", new Type[]{typeof(string)}).
											 Invoke(item, new Object[]{columnValues[colIndex]});
							
							if(!propInfo.CanWrite)
							{
								break;
							}
							propInfo.SetValue(item, propValue, null);
							break;
						}
					}
				}
				list.Add(item);
			}
			return list;
		}
	}
}
