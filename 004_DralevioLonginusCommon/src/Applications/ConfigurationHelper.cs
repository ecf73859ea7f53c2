/*
 * Applies an XML diff document to a target XML document. Non-element children of the diff root and
 * elements named Original are skipped. Each other child's XPath attribute is rewritten with the
 * target root's namespace prefix and then selected in the target. Remove deletes every match. Add
 * works on a fresh copy of the first match. Any other name edits the first match in place, after
 * building the path if nothing matched. The path overload loads both files, merges them, and
 * overwrites the target file with tab indentation.
 */
namespace Dralevio.Longinus.Common.Applications
{
	using System;
	using System.Linq;
	using System.IO;
	using System.Text;
	using System.Xml;


	public static class ConfigurationHelper
	{
		public static void Merge(string outputDocPath, string diffDocPath)
		{
			var outputDoc = new XmlDocument();
			outputDoc.Load(outputDocPath);
			var diffDoc = new XmlDocument();
			diffDoc.Load(diffDocPath);
			Merge(outputDoc, diffDoc);
			var xmlWriterSettings = new XmlWriterSettings { Indent = true, IndentChars = "\t" };
			using(var xmlWriter = XmlWriter.Create(outputDocPath, xmlWriterSettings)) {
				outputDoc.Save(xmlWriter);
			}
		}

		public static void Merge(XmlDocument outputDoc, XmlDocument diffDoc)
		{
			var outputRoot = outputDoc.DocumentElement;
			var prefix = outputRoot.Prefix;
			var ns = outputRoot.NamespaceURI;
			var namespaceManager = new XmlNamespaceManager(outputDoc.NameTable);
			// XPath has no default namespace, so a root in a namespace but without a prefix gets
			// "n" bound to that namespace. The prefix variable itself becomes "n", so path
			// rewriting and node creation use it too. A root with neither a prefix nor a namespace
			// leaves paths untouched.
			if(prefix.Length == 0 && ns.Length != 0) namespaceManager.AddNamespace(prefix="n", ns);
			else if(prefix.Length != 0) namespaceManager.AddNamespace(prefix, ns);
			foreach(XmlNode diffNode in diffDoc.DocumentElement.ChildNodes) {
				var diffNodeName = diffNode.Name;
				if(diffNode.NodeType != XmlNodeType.Element
					|| diffNodeName == "Original")
					continue;
				string xPath;
				// A diff element without an XPath attribute makes the indexer return null, and the
				// resulting NullReferenceException is reported as InvalidDataException. Diff
				// elements before it have already been applied to outputDoc.
				try { xPath = MakeNameSpaces(diffNode.Attributes["XPath"].Value, prefix); }
				catch(NullReferenceException) { throw new InvalidDataException("Missing 'xpath' attribute"); }
				var nodeList = outputDoc.SelectNodes(xPath, namespaceManager);
				if(diffNodeName == "Remove") {
					foreach(XmlNode n in nodeList) n.ParentNode.RemoveChild(n);
					continue;
				}
				XmlNode outputNode;
				// With no match the whole path is created. With Add, a deep copy of the first
				// match is appended to the same parent and edited, leaving the match itself
				// unchanged.
				if(nodeList.Count == 0) outputNode = AddNodeFromXPath(outputDoc, xPath, prefix, ns);
				else if(diffNodeName == "Add") outputNode = CloneNode(nodeList[0], xPath);
				else outputNode = nodeList[0];
				// modify output node
				var valueAttr = diffNode.Attributes["Value"];
				if(valueAttr != null) {
					var valueNode = GetValueChildNode(outputNode);
					// Add appends to the existing text, so text "a" with Value "b" gives "ab"; on
					// a clone this extends the copied text. Any other name overwrites it.
					if(diffNodeName != "Add") valueNode.Value = valueAttr.Value;
					else valueNode.Value = valueNode.Value + valueAttr.Value;
				} else if(diffNode.ChildNodes.Count != 0) {
					// Children of the diff element are used only when it has no Value attribute.
					// Add keeps the current children and appends; other names clear them first.
					// ImportNode is needed because the diff children belong to another document.
					if(diffNodeName != "Add")
						while(outputNode.FirstChild != null)
							outputNode.RemoveChild(outputNode.FirstChild);
					foreach(XmlNode child in diffNode.ChildNodes)
						outputNode.AppendChild(outputDoc.ImportNode(child, true));
				}
			}
		}

		private static XmlNode CloneNode(XmlNode xmlNode, string xPath)
		{
			var cloneNode = xmlNode.CloneNode(true);
			var parentNode = xmlNode.ParentNode;
			// A node without a parent cannot get a sibling, so the match itself is returned and
			// edited.
			if(parentNode == null) return xmlNode;
			return parentNode.AppendChild(cloneNode);
		}

		private static string MakeNameSpaces(string value, string prefix)
		{
			// With prefix "n", "/a/b[@x='1']" becomes "/n:a/n:b[@x='1']".
			if(prefix.Length == 0) return value;
			prefix = prefix + ":";
			var sb = new StringBuilder(value.Length * 3 / 2);
			var indexOfStart = 0;
			int indexOfFound;
			// Each segment runs up to and including the next '/' or '[', so names inside
			// predicates get the prefix too: "/a/b[c='1']" becomes "/n:a/n:b[n:c='1']".
			while((indexOfFound = value.IndexOfAny(new[] { '/', '[' }, indexOfStart)) != -1) {
				if(TakesPrefix(value, indexOfStart)) sb.Append(prefix);
				sb.Append(value, indexOfStart, indexOfFound - indexOfStart+1);
				indexOfStart = indexOfFound + 1;
			}
			if(indexOfStart != value.Length) {
				if(TakesPrefix(value, indexOfStart)) sb.Append(prefix);
				sb.Append(value, indexOfStart, value.Length - indexOfStart);
			}
			return sb.ToString();
		}

		// The very first step, attribute steps, the empty step of "//" and index predicates are
		// never prefixed.
		private static bool TakesPrefix(string value, int index)
		{
			return index != 0 && value[index] != '@' && value[index] != '/' && !char.IsDigit(value[index]);
		}

		private static XmlNode GetValueChildNode(XmlNode outputNode)
		{
			if(outputNode.NodeType == XmlNodeType.Attribute
				|| outputNode.NodeType == XmlNodeType.Text)
				return outputNode;
			// An element without a text child (one just created or added) gets an empty one.
			return outputNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => node.NodeType == XmlNodeType.Text)
				?? outputNode.AppendChild(outputNode.OwnerDocument.CreateTextNode(""));
		}

		private static void AddNodeValue(XmlNode outputNode, string value)
		{
			if(outputNode.NodeType == XmlNodeType.Attribute
				|| outputNode.NodeType == XmlNodeType.Text) {
				outputNode.Value = outputNode.Value + value;
			} else if(outputNode.NodeType == XmlNodeType.Element) {
				var valueNode = outputNode.ChildNodes.Cast<XmlNode>().
					FirstOrDefault(node => node.NodeType == XmlNodeType.Text);
				if(valueNode != null) valueNode.Value = valueNode.Value + value;
			}
		}

		private static XmlNode AddNodeFromXPath(XmlDocument outputDoc, string xPath, string prefix, string ns)
		{
			// Empty entries are removed, so the leading '/' and any '//' yield no step. The walk
			// starts at the document node and descends one step at a time.
			var xPathExp = xPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			XmlNode outputNode = outputDoc;
			// create document path
			foreach(var xPathSubset in xPathExp) {
				// An attribute step is added to the current node and ends the walk, so no step
				// after it is built.
				if(xPathSubset[0] == '@') {
					var xmlAttribute = outputNode.Attributes.Append(outputDoc.CreateAttribute(xPathSubset.Substring(1)));
					outputNode = xmlAttribute; // last step of xpath
					return xmlAttribute;
				} else {
					// Each element step is expected to start with the prefix and ':' added by
					// MakeNameSpaces, which is cut off: "n:b" gives "b".
					var localName = prefix.Length != 0 ?
						xPathSubset.Substring(prefix.Length + 1)
						: xPathSubset;
					var subNode = outputNode.ChildNodes.Cast<XmlNode>().
							FirstOrDefault(node => node.NodeType == XmlNodeType.Element
								&& node.LocalName == localName);
					// An existing child element with that local name is reused. Otherwise one is
					// created in the root namespace, using whatever prefix the current node maps
					// to it.
					if(subNode == null)
						subNode = outputNode.
							AppendChild(outputDoc.CreateElement(outputNode.GetPrefixOfNamespace(ns), localName, ns));
					outputNode = subNode;
				}
			}
			return outputNode;
		}

		private static readonly char[] XPathExpSeps = { '[', ']', '{', '}', '(', ')'};
	}
}
