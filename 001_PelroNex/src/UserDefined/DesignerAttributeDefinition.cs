/*
 * Defines a user attribute as a name plus a value type limited to SupportedTypes. The private
 * setter throws ArgumentException for any other type. TypeAsString lets the type be read and set
 * as its type name string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelroNex.UserDefined
{
	public class DesignerAttributeDefinition
	{
		static internal readonly HashSet<Type> SupportedTypes = new HashSet<Type>
		{
			typeof (int),
			typeof (string),
			typeof (bool),
			typeof (double),
			typeof (DateTime)
		};

		public string AttributeName { get; set; }

		internal Type AttributeType
		{
			get { return _attributeType; }
			private set 
			{
				if (!IsSupported(value)) throw new ArgumentException(String.Format("Type {0} is not supported", value));
				_attributeType = value;
			}
		}

		public string TypeAsString
		{
			get { return AttributeType.ToString(); }
			set
			{
				// Type.GetType returns null for an unknown name, and IsSupported then rejects it
				// with ArgumentException.
				var type = Type.GetType(value);
				AttributeType = type;
			}
		}

		internal DesignerAttributeDefinition(string attributeName, Type attributeType)
		{
			AttributeName = attributeName;
			AttributeType = attributeType;
		}

		private bool IsSupported(Type type)
		{
			return SupportedTypes.Any(x => x.Equals(type));
		}

		public override string ToString()
		{
			return AttributeName + " " + TypeAsString;
		}

		private Type _attributeType;
	}
}
