/*
 * Holds an XML element in memory: a name, an optional trimmed text value, attributes that can each
 * have several values, and child elements grouped by tag name. ReadElement loads a file with
 * XmlTextReader. It builds each element and recurses into every child start tag, so the reader
 * moves through the document once, depth first. WriteElement walks the tree the same way through
 * XmlTextWriter. The file-level overloads turn any exception into a null or false result.
 */
using System;
using System.Xml;
using System.Collections;

namespace Calnerix.Xml.XmlObject
{
	public class XmlBaseElement
	{
		// fields
		private string _name;
		private string _value;

		/// <summary>
		/// Maps each attribute name to an ArrayList of its values in the order they were added, so
		/// a repeated name keeps every value instead of replacing the first.
		/// </summary>
		private Hashtable _attributes;
		/// <summary>
		/// Maps each child tag name to an ArrayList of the children with that name; names come back
		/// in Hashtable enumeration order, not the order the children were added.
		/// </summary>
		private Hashtable _childElements;

		// properties
		public XmlBaseElement[] this[string elementName]
		{
			get
			{
				return getChildElements(elementName);
			}
		}
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name=value;
			}
		}

		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value=value;
			}
		}
		

		// constructors
		public XmlBaseElement(string name)
		{
			_name=name;
			_attributes=new Hashtable();
			_childElements=new Hashtable();
		}
		public XmlBaseElement() : this(null)
		{
		}

		public string[] getChildElementNames()
		{
			return (string[])new ArrayList(_childElements.Keys).ToArray(typeof(string));
		}

		/// <summary>
		/// Copies the stored list into a new array, so changing the array does not change this
		/// element; an unknown name gives an empty array, not null.
		/// </summary>
		public XmlBaseElement[] getChildElements(string elementName)
		{
			if (_childElements.ContainsKey(elementName))
				return (XmlBaseElement[])((ArrayList)_childElements[elementName]).ToArray(typeof(XmlBaseElement));
			else
			{
				return new XmlBaseElement[0];
			}
		}

		public string[] getAttributeKeys()
		{
			return (string[])new ArrayList(_attributes.Keys).ToArray(typeof(string));
		}

		public string[] getAttributes(string attributeName)
		{
			if (_attributes.ContainsKey(attributeName))
				return (string[])((ArrayList)_attributes[attributeName]).ToArray(typeof(string));
			else
			{
				return new string[0];
			}
		}

		public void AddChildElement(XmlBaseElement element)
		{
			// The child is filed under its Name as it is at this call; a child whose Name is null
			// is dropped without error, because addChildElement skips null keys.
			addChildElement(element.Name, element);
		}
		public void AddAttribute(string key, string value)
		{
			addAttribute(key, value);
		}

		private void addAttribute(string key, string value)
		{
			if (key!=null)
			{
				if (!_attributes.ContainsKey(key))
				{
					ArrayList list=new ArrayList();
					list.Add(value);
					_attributes.Add(key, list);
				}
				else
				{
					ArrayList subArray=(ArrayList)_attributes[key];
					subArray.Add(value);
				}
			}
		}
		private void addChildElement(string key, XmlBaseElement value)
		{
			if (key!=null)
			{
				if (!_childElements.ContainsKey(key))
				{
					ArrayList list=new ArrayList();
					list.Add(value);
					_childElements.Add(key, list);
				}
				else
				{
					ArrayList subArray=(ArrayList)_childElements[key];
					subArray.Add(value);
				}
			}
		}

		public static XmlBaseElement ReadElement(string fileName)
		{
			try
			{
				XmlTextReader xmlReader=new XmlTextReader(fileName);
				try
				{
					// A null resolver stops the reader from fetching external DTDs or entities
					// named in the file. MoveToContent skips the declaration, comments and
					// whitespace, so the read starts on the root element.
					xmlReader.XmlResolver=null;
					xmlReader.WhitespaceHandling=WhitespaceHandling.Significant;
					xmlReader.MoveToContent();
					return ReadElement(xmlReader);
				}
				finally
				{
					xmlReader.Close();
				}
			}
			catch (Exception)
			{
				// Any failure, such as a missing file or malformed XML, shows up only as a null
				// result.
				return null;
			}
		}

		/// <summary>
		/// Expects the reader on a start tag and leaves it on this element's end tag, which the
		/// recursive call in the loop below relies on.
		/// </summary>
		public static XmlBaseElement ReadElement(XmlTextReader xmlReader)
		{
			String name=xmlReader.Name;
			if (name!=null)
			{
				XmlBaseElement element=new XmlBaseElement();
				element._name=name;
				if (xmlReader.HasAttributes)
				{
					//reads all attributes for this element
					if (xmlReader.MoveToFirstAttribute())
					{
						element.addAttribute(xmlReader.Name, xmlReader.Value);
						while(xmlReader.MoveToNextAttribute())
						{
							element.addAttribute(xmlReader.Name, xmlReader.Value);
						}
					}
				}
				// After a child returns, the reader sits on the child's end tag. In
				// <a><a>x</a></a> that end tag would match the loop test and stop the outer read
				// early, so the flag forces one more Read.
				bool skipReading=false;
				//reads element
				while ((skipReading || xmlReader.Name!=element.Name || xmlReader.NodeType!=XmlNodeType.EndElement) && xmlReader.Read())
				{
					skipReading=false;
					if (xmlReader.NodeType==XmlNodeType.Text)
					{
						// ReadString moves the reader past the text onto the next markup, such as a
						// child's start tag, which is read below; the trimmed text replaces any text
						// read earlier.
						element._value=xmlReader.ReadString().Trim();
					}
					if (xmlReader.IsEmptyElement)
					{
						//empty child element such as <value />: a child with the value ""
						XmlBaseElement child=new XmlBaseElement(xmlReader.Name);
						child._value="";
						element.addChildElement(child.Name, child);
					}
					else if (xmlReader.NodeType==XmlNodeType.Element)
					{
						//element is child element, read it
						XmlBaseElement child=ReadElement(xmlReader);
						if (child!=null)
							element.addChildElement(child.Name, child);
						skipReading=true;
					}
				}
				return element;
			}
			return null;
		}

		public static bool WriteElement(XmlBaseElement element, string fileName)
		{
			try
			{
				// Encoding.Default is the system's current code page; WriteStartDocument emits the
				// XML declaration before the root element.
				XmlTextWriter textWriter=new XmlTextWriter(fileName, System.Text.Encoding.Default);
				try
				{
					textWriter.Formatting=Formatting.Indented;
					textWriter.WriteStartDocument();
					WriteElement(element, textWriter);
					return true;
				}
				finally
				{
					textWriter.Close();
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void WriteElement(XmlBaseElement element, XmlTextWriter xmlWriter)
		{
			if (element != null)
			{
				// write start
				xmlWriter.WriteStartElement(element.Name);
				// write attributes text
				if (element.getAttributeKeys().Length!=0)
				{
					// Each value of a multi-valued attribute is written as a separate attribute
					// with the same name, in stored order.
					foreach (string key in element.getAttributeKeys())
					{
						foreach (string attribute in element.getAttributes(key))
						{
							xmlWriter.WriteAttributeString(key, attribute);
						}
					}
				}

				// write content text
				if (element.Value==null)
				{
					//write child elements
					foreach (string key in element.getChildElementNames())
					{
						// Children are written only when Value is null. An element with any text,
						// including the "" that ReadElement gives an empty tag, is written with
						// that text and no children.
						foreach (XmlBaseElement child in element.getChildElements(key))
						{
							WriteElement(child, xmlWriter);
						}
					}
				}
				else
					xmlWriter.WriteString(element.Value);

				// write end
				xmlWriter.WriteEndElement();
			}
		}
	}
}
