/*
 * Attribute that records validation rules: a format string and an optional type, range, tick size,
 * excluded value, maximum length and multiplier. AllowMultiple lets one target carry several
 * rules, and Inherited=false keeps them off derived members. Format and Type are set only through
 * the constructors; the other values can also be given as named arguments.
 */
using System;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for ValidationAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.All,Inherited=false,AllowMultiple=true)]
	public class ValidationAttribute: Attribute
	{
		private string m_Format;
		private Type m_Type;
		private Object m_MinValue;
		private Object m_MaxValue;
		private Object m_TickSize;
		private Object m_NotAcceptedValue;
		private Object m_MaxLength;
		private Object m_MultiplierValue;
		
		public string Format
		{
			get{ return this.m_Format; }
		}
		
		public Type Type
		{
			get{ return this.m_Type; }
		}

		public Object MinValue
		{
			get{ return this.m_MinValue; }
			set{ this.m_MinValue = value; }
		}
		
		public Object MaxValue
		{
			get{ return this.m_MaxValue; }
			set{ this.m_MaxValue = value; }
		}
		
		public Object TickSize
		{
			get{  return this.m_TickSize; }
			set{  this.m_TickSize = value;}
		}
		
		public Object NotAcceptedValue
		{
			get{ return this.m_NotAcceptedValue; }
			set{ this.m_NotAcceptedValue = value; }
		}

		public Object MaxLength
		{
			get{ return this.m_MaxLength; }
			set{ this.m_MaxLength = value; }
		}

		public Object MultiplierValue
		{
			get{ return this.m_MultiplierValue; }
			set{ this.m_MultiplierValue = value; }
		}
		
		public ValidationAttribute(string format)
		{
			this.m_Format = format;
		}
		
		public ValidationAttribute(string format, Type type)
		{
			this.m_Format = format;
			this.m_Type = type;
		}

		/// <summary>
		/// Min and max are held as objects, so any attribute-legal constant fits; nothing here
		/// checks that they match the given type or that min is below max.
		/// </summary>
		public ValidationAttribute(string format, Type type, Object minValue, Object maxValue)
		{
			this.m_Format = format;
			this.m_Type = type;
			this.m_MinValue= minValue;
			this.m_MaxValue = maxValue;
		}
	}
}
