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
				
				string[] arrayVal = line.Split(seperator.ToCharArray());
				Object objType = Activator.CreateInstance(type);

				foreach(PropertyInfo propInfo in props)
				{
					foreach(Attribute objAttribute in propInfo.GetCustomAttributes(true))
					{
						if(objAttribute is ColumnUsageAttribute)
						{
							ColumnUsageAttribute attribute = objAttribute as ColumnUsageAttribute;
							int colIndex = attribute.ColumnIndex;
							if(attribute.OptionalProperty != null && arrayVal[colIndex].Trim() == string.Empty)
							{
								break;
							}
							object objProp= propInfo.PropertyType == typeof(string) ? arrayVal[colIndex] : propInfo.PropertyType.GetMethod("Parse", new Type[]{typeof(string)}).
											 Invoke(objType, new Object[]{arrayVal[colIndex]});
							
							if(!propInfo.CanWrite)
							{
								break;
							}
							propInfo.SetValue(objType, objProp, null);
							break;
						}
					}
				}
				list.Add(objType);
			}
			return list;
		}
	}
}
