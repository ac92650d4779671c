/*
 * Loads an XML file named by a path, which every method except one updateXml overload first passes
 * through Utils.GetMapPath, and then either edits it in place through XmlDocument and saves it
 * back, or reads it into a DataTable, dictionaries or strings. The ReadXml overloads go through
 * DataSet.ReadXml and a DataView, sorting by the first column or by a caller-given sort and
 * filtering with a caller-given expression. The overloads that take Size copy the first rows of
 * that view into a new table. The attribute and text readers and the updaters work on nodes picked
 * by XPath, and the "Text" key that readXmlAttr produces is the one updateXml treats as inner
 * text. The class holds no fields, so every file access loads the file anew; on a caught exception
 * a method writes its text to Err.ErrString and returns false, null, an empty string or what it
 * had gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace CyriFen
{
    /// <summary>
    /// XML数据助手类
    /// </summary>
    public class XmlHelper
    {
        #region "XML新增"
        /// <summary>
        ///  新增XML节点
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="RootNodeName">根节点名称</param>
        /// <param name="CreateChildNode">生成的XML元素</param>
        /// <param name="Keys">属性名称</param>
        /// <param name="KeyValues">属性对应的值</param>
        /// <returns>true:新增成功；false:新增失败</returns>
        public static bool AddElement(string XmlPath, string RootNodeName, string CreateChildNode, string[] Keys, string[] KeyValues)
        {
            try
            {
                {
                    string xmlFile = Utils.GetMapPath(XmlPath);
                    XmlDocument xmldoc = new XmlDocument();
                    // With no resolver, external DTDs and entities that the file refers to are not
                    // fetched while loading.
                    xmldoc.XmlResolver = null;
                    xmldoc.Load(xmlFile);

                    // The name is evaluated as XPath from the document node, so the document
                    // element's name, or a path such as "root/group", selects the parent. If
                    // nothing matches, root is null and AppendChild throws, which is caught, and
                    // false is returned before anything is saved.
                    XmlNode root = xmldoc.SelectSingleNode(RootNodeName);
                    XmlElement xe = xmldoc.CreateElement(CreateChildNode);
                    // Keys and KeyValues are paired by index. If KeyValues is shorter, the index
                    // throws and the file is left unchanged, while extra KeyValues are ignored.
                    // Duplicate keys keep the last value, since SetAttribute overwrites.
                    for (int i = 0; i < Keys.Length; i++)
                    {
                        xe.SetAttribute(Keys[i], KeyValues[i]);
                    }
                    root.AppendChild(xe);
                    // Save rewrites the whole file, with the new element appended as the last
                    // child of the parent.
                    xmldoc.Save(xmlFile);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack included, is stored; the caller only sees false.
                Err.ErrString = ex.ToString();
                return false;
            }
        }
        #endregion

        #region "XML删除"

        /// <summary>
        /// 删除XML节点
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="RootNodeName">根节点名称</param>
        /// <param name="Key">删除数据的条件属性</param>
        /// <param name="KeyValue">删除数据的条件属性值</param>
        /// <returns>true:删除成功；false:删除失败</returns>
        public static bool DeleteNode(string XmlPath, string RootNodeName, string Key, string KeyValue)
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                string strFile = Utils.GetMapPath(XmlPath);
                xml.Load(strFile);
                // Only direct children of the selected node are scanned, in document order.
                foreach (XmlNode n in xml.SelectSingleNode(RootNodeName).ChildNodes)
                {
                    // Each child must be an element. A comment or other non-element child makes
                    // the cast throw, so the method returns false and nothing is saved.
                    XmlElement xe = (XmlElement)n;
                    if (xe.GetAttribute(Key) == KeyValue)
                    {
                        // Only the first child whose attribute equals KeyValue is removed, and the
                        // break stops the scan so the live ChildNodes list is not walked after the
                        // removal. A child lacking the attribute reads as an empty string, so a
                        // KeyValue of "" removes the first such child.
                        xe.ParentNode.RemoveChild(n);//删除指定的节点
                        break;
                    }
                }
                // The file is saved and true is returned even when no child matched, so true does
                // not mean a node was removed.
                xml.Save(strFile);
                return true;
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
                return false;
            }
        }
        #endregion
        #region "XML查询"

        /// <summary>
        /// 读出XML文件数据(无查询时时使用)
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <returns>XML格式的DataTable格式的值；null:异常</returns>
        public static DataTable ReadXml(string XmlPath)
        {
            DataTable tab = null;
            try
            {
                string xmlFile = Utils.GetMapPath(XmlPath);
                DataSet ds = new DataSet();
                // When the schema is inferred, every column holds strings, so the sorts below
                // compare text: in descending order "9" comes before "10". If the file yields no
                // table, Tables[0] throws and null is returned.
                ds.ReadXml(xmlFile);
                if (ds != null)
                {
                    // The sort is set on the table's DefaultView, not applied to its rows. The
                    // returned table keeps file order, and the descending first-column order is
                    // seen only through tab.DefaultView.
                    ds.Tables[0].DefaultView.Sort = ds.Tables[0].Columns[0] + " Desc";
                    tab = ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
            }
            return tab;
        }

        /// <summary>
        /// 读出XML文件数据，显示限制条数
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="Size">显示数量</param>
        /// <returns>查询的结果集；null:异常数据</returns>
        public static DataTable ReadXml(string XmlPath, int Size)
        {
            //XML格式的DataTable格式的值，显示部分数据
            DataTable tab = null;
            try
            {
                string xmlFile = Utils.GetMapPath(XmlPath);
                DataSet ds = new DataSet();
                ds.ReadXml(xmlFile);
                if (ds == null)
                {
                    return tab;
                }
                else
                {
                    DataTable dtb = new DataTable();
                    DataView dv = ds.Tables[0].DefaultView;
                    // Unlike the overloads without Size, the sorted order is carried into the rows
                    // added below.
                    dv.Sort = ds.Tables[0].Columns[0].ColumnName + " desc";
                    // ToTable copies the view's rows in sorted order; only its schema is used
                    // afterwards, through Clone.
                    dtb = dv.ToTable();

                    DataTable dtbItem = new DataTable();
                    // Clone copies columns and constraints but no rows, giving an empty table of
                    // the same shape to fill.
                    dtbItem = dtb.Clone();//克隆与 dtb数据结构相同的表 
                    // Takes the first Size rows of the sorted view. With Size 5 and 3 rows, all 3
                    // are copied; with Size 10 and 40 rows, the 10 highest by the first column are
                    // copied. A Size of zero or less yields an empty table that still has the full
                    // schema.
                    for (int i = 0; i < Size && i < dv.Count; i++)
                    {
                        // ItemArray copies the row's values, so the result shares no rows with the
                        // loaded table.
                        dtbItem.Rows.Add(dv[i].Row.ItemArray);
                    }
                    tab = dtbItem;
                }
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
            }
            return tab;
        }

        /// <summary>
        /// 读出XML文件数据(有查询时时使用)
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="SearchConditions">查询条件</param>
        /// <returns>查询的结果集；null:异常数据</returns>
        public static DataTable ReadXml(string XmlPath, string SearchConditions)
        {
            DataTable tab = null;
            try
            {
                string xmlFile = Utils.GetMapPath(XmlPath);
                DataSet ds = new DataSet();
                ds.ReadXml(xmlFile);
                if (ds != null)
                {
                    DataView dv = ds.Tables[0].DefaultView;
                    dv.Sort = ds.Tables[0].Columns[0] + " Desc";
                    // RowFilter takes a DataColumn expression such as "Name = 'a'", and a
                    // malformed one throws, so null is returned. The filter and sort live only on
                    // tab.DefaultView; the table itself still holds every row.
                    dv.RowFilter = SearchConditions;
                    tab = ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
            }
            return tab;
        }

        /// <summary>
        /// 读出XML文件数据，显示限制条数(有查询时时使用)
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="Size">显示数量</param>
        /// <param name="SearchConditions">查询条件</param>
        /// <returns>查询的结果集；null:异常数据</returns>
        public static DataTable ReadXml(string XmlPath, int Size, string SearchConditions)
        {
            //XML格式的DataTable格式的值，显示部分数据
            DataTable tab = null;
            try
            {
                string xmlFile = Utils.GetMapPath(XmlPath);
                DataSet ds = new DataSet();
                ds.ReadXml(xmlFile);
                if (ds == null)
                {
                    return tab;
                }
                else
                {
                    DataTable dtb = new DataTable();
                    DataView dv = ds.Tables[0].DefaultView;
                    dv.Sort = ds.Tables[0].Columns[0].ColumnName + " desc";
                    // The filter is applied before the rows are copied, so Size counts matching
                    // rows only: with 3 matches and Size 10, 3 rows come back.
                    dv.RowFilter = SearchConditions;
                    dtb = dv.ToTable();

                    DataTable dtbItem = new DataTable();
                    dtbItem = dtb.Clone();//克隆与 dtb数据结构相同的表 
                    for (int i = 0; i < Size && i < dv.Count; i++)
                    {
                        dtbItem.Rows.Add(dv[i].Row.ItemArray);
                    }
                    tab = dtbItem;
                }
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
            }
            return tab;
        }
        /// <summary>
        /// 读出XML文件数据(有查询时时使用)
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="Sort">排序字段</param>
        /// <param name="SearchConditions">查询条件</param>
        /// <returns>查询的结果集；null:异常数据</returns>
        public static DataTable ReadXml(string XmlPath, string Sort, string SearchConditions)
        {
            DataTable tab = null;
            try
            {
                string xmlFile = Utils.GetMapPath(XmlPath);
                DataSet ds = new DataSet();
                ds.ReadXml(xmlFile);
                if (ds != null)
                {
                    DataView dv = ds.Tables[0].DefaultView;
                    // Sort is given straight to the view as column names with optional ASC or
                    // DESC, e.g. "Date DESC, Id". An unknown column throws and null is returned,
                    // and an empty string leaves rows in file order.
                    dv.Sort = Sort;
                    dv.RowFilter = SearchConditions;
                    // Returns the full table; the caller-given order and filter apply only through
                    // tab.DefaultView.
                    tab = ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
            }
            return tab;
        }

        /// <summary>
        /// d读出XML文件数据，显示限制条数(有查询时时使用)
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="Size">显示数量</param>
        /// <param name="Sort">排序字段</param>
        /// <param name="SearchConditions">查询条件</param>
        /// <returns>查询的结果集；null:异常数据</returns>
        public static DataTable ReadXml(string XmlPath, int Size, string Sort, string SearchConditions)
        {
            //XML格式的DataTable格式的值，显示部分数据
            DataTable tab = null;
            try
            {
                string xmlFile = Utils.GetMapPath(XmlPath);
                DataSet ds = new DataSet();
                ds.ReadXml(xmlFile);
                if (ds == null)
                {
                    return tab;
                }
                else
                {
                    DataTable dtb = new DataTable();
                    DataView dv = ds.Tables[0].DefaultView;
                    // The caller's Sort replaces the fixed first-column order, and the first Size
                    // rows of the sorted and filtered view are then copied as in the other limited
                    // overloads.
                    dv.Sort = Sort;
                    dv.RowFilter = SearchConditions;
                    dtb = dv.ToTable();

                    DataTable dtbItem = new DataTable();
                    dtbItem = dtb.Clone();//克隆与 dtb数据结构相同的表 
                    for (int i = 0; i < Size && i < dv.Count; i++)
                    {
                        dtbItem.Rows.Add(dv[i].Row.ItemArray);
                    }
                    tab = dtbItem;
                }
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
            }
            return tab;
        }
        /// <summary>
        /// 读取XML节点属性
        /// </summary>
        /// <param name="XmlPath"></param>
        /// <returns></returns>
        public static Dictionary<string, string> readXmlAttr(string XmlPath, string XPath)
        {
            Dictionary<string, string> attrs = null;
            try
            {
                string xmlpath = Utils.GetMapPath(XmlPath);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(xmlpath);
                XmlNode node = xmldoc.SelectSingleNode(XPath);
                if (node == null)
                {
                    // Null here means the XPath matched nothing. An empty dictionary cannot come
                    // back, since "Text" is always added.
                    return attrs;
                }
                XmlAttributeCollection AttrCollection = node.Attributes;
                attrs = new Dictionary<string, string>();
                // The "Text" key carries the node's InnerText, which joins the text of all
                // descendants. updateXml with IsNodes false reads the same key back as inner text.
                attrs.Add("Text", node.InnerText);
                foreach (XmlAttribute Attr in AttrCollection)
                {
                    // An attribute actually named "Text" collides with the key above and Add
                    // throws; the catch then returns the dictionary built so far, not null.
                    attrs.Add(Attr.Name, Attr.Value);
                }
                return attrs;
            }
            catch (Exception es)
            {
                Err.ErrString = es.ToString();
                return attrs;
            }
        }

        /// <summary>
        /// 读取XML节点属性(Nodes)
        /// </summary>
        /// <param name="XmlPath"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> readXmlAttr(string XmlPath, string XPath, bool isCollection)
        {
            List<Dictionary<string, string>> attrsList = null;
            try
            {
                string xmlpath = Utils.GetMapPath(XmlPath);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(xmlpath);
                // SelectNodes returns every match in document order, and no match gives an empty
                // list rather than null.
                XmlNodeList xmlnodes = xmldoc.SelectNodes(XPath);
                attrsList = new List<Dictionary<string, string>>();
                foreach (XmlNode xmlnode in xmlnodes)
                {
                    Dictionary<string, string> attrs = null;
                    if (xmlnode != null)
                    {
                        XmlAttributeCollection AttrCollection = xmlnode.Attributes;
                        attrs = new Dictionary<string, string>();
                        // Here the node's own name, not "Text", is the key for its InnerText, so
                        // an attribute with the same name as the element makes Add throw.
                        attrs.Add(xmlnode.Name, xmlnode.InnerText);
                        // Attributes is null for nodes that are not elements, such as text or
                        // attribute nodes picked by the XPath. The foreach then throws, and the
                        // catch returns the dictionaries gathered before that node.
                        foreach (XmlAttribute Attr in AttrCollection)
                        {
                            attrs.Add(Attr.Name, Attr.Value);
                        }
                        attrsList.Add(attrs);
                    }
                }
                return attrsList;
            }
            catch (Exception es)
            {
                Err.ErrString = es.ToString();
                return attrsList;
            }
        }
        /// <summary>
        /// 读取节点的属性值（根据属性名）
        /// </summary>
        /// <param name="XmlPath"></param>
        /// <param name="XPath"></param>
        /// <param name="Attribute"></param>
        /// <returns></returns>
        public static string readXmlAttr(string XmlPath, string XPath, string Attribute)
        {
            string attribute = "";
            try
            {
                string xmlpath = Utils.GetMapPath(XmlPath);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(xmlpath);
                XmlNode node = xmldoc.SelectSingleNode(XPath);
                if (node != null)
                {
                    // The indexer returns null when the node lacks that attribute, so .Value
                    // throws and the catch returns "". A missing node and a missing attribute
                    // therefore both yield an empty string.
                    attribute = node.Attributes[Attribute].Value;
                }
                return attribute;
            }
            catch (Exception es)
            {
                Err.ErrString = es.ToString();
                return attribute;
            }
        }
        /// <summary>
        /// 读取节点的内容
        /// </summary>
        /// <param name="XmlPath"></param>
        /// <param name="XPath"></param>
        /// <returns></returns>
        public static string readXmlText(string XmlPath, string XPath)
        {
            string Text = "";
            try
            {
                string xmlpath = Utils.GetMapPath(XmlPath);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(xmlpath);
                XmlNode node = xmldoc.SelectSingleNode(XPath);
                if (node != null)
                {
                    // InnerText joins the text of all descendants, e.g. <a>x<b>y</b></a> gives
                    // "xy".
                    Text = node.InnerText;
                }
                return Text;
            }
            catch (Exception es)
            {
                Err.ErrString = es.ToString();
                return Text;
            }
        }

        /// <summary>
        /// 读取节点的子节点的文本内容（节点不包含属性的情况下时使用）
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="XPath">XPath名</param>
        /// <param name="IsCollection"></param>
        /// <returns></returns>
        public static Dictionary<string, string> readXmlText(string XmlPath, string XPath, bool IsCollection)
        {
            // This overload has no try/catch: a failing path, an unreadable file or a duplicate
            // child name throws to the caller instead of setting Err.ErrString.
            string xmlpath = Utils.GetMapPath(XmlPath);

            Dictionary<string, string> dic = null;
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(xmlpath);
            XmlNode node = xmldoc.SelectSingleNode(XPath);
            if (node != null)
            {
                XmlNodeList childNodes = node.ChildNodes;
                
                dic = new Dictionary<string, string>();
                foreach (XmlNode childnode in childNodes)
                {
                    // Keys are child node names. Text children are keyed "#text", and two children
                    // with the same name, such as <a><b>1</b><b>2</b></a>, make Add throw.
                    dic.Add(childnode.Name, childnode.InnerText);
                }
            }
            return dic;
        }

        /// <summary>
        /// d读取节点的子节点的文本内容（节点包含属性或仅是其它节点时使用）
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="XPath">XPath名</param>
        /// <param name="Key">节点名</param>
        /// <returns></returns>
        public static string readXmlText(string XmlPath, string XPath, string Key)
        {
            try
            {
                string xmlpath = Utils.GetMapPath(XmlPath);
                
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(xmlpath);

                // Nodes are tried in document order and the first match wins; within each node,
                // attributes are checked before children.
                XmlNodeList xmlnodes = xmldoc.SelectNodes(XPath);
                foreach (XmlNode xmlnode in xmlnodes)
                {
                    if (xmlnode != null)
                    {
                        foreach (XmlAttribute attr in xmlnode.Attributes)
                        {
                            // Compares attribute values, not names. With <item
                            // id="k"><n>A</n><v>B</v></item> and Key "k", the result is the whole
                            // item's InnerText, "AB".
                            if (attr.Value == Key)
                            {
                                return xmlnode.InnerText;
                            }
                        }
                        foreach (XmlNode childnode in xmlnode.ChildNodes)
                        {
                            // A child whose text matches Key also returns the parent's InnerText,
                            // so Key "A" in the example above still yields "AB", not "A".
                            if (childnode.InnerText == Key)
                            {
                                return xmlnode.InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception es)
            {
                Err.ErrString = es.ToString();
                return "";
            }
            // Reached when no node matched, or when the XPath selected nothing.
            return "";
        }

        #endregion
        #region "XML保存"
        /// <summary>
        /// 保存XML文件
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="XmlPath"></param>
        /// <returns></returns>
        public static bool SaveXml(DataTable tab, string XmlPath)
        {
            try
            {
                {
                    string xmlFile = Utils.GetMapPath(XmlPath);
                    // WriteXml serializes the table and replaces any existing file at that path.
                    tab.WriteXml(xmlFile);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept here, while the other catching methods store the full
                // exception text.
                Err.ErrString = ex.Message;
                return false;
            }
        }
        #endregion
        #region "XML修改"

        /// <summary>
        /// 修改XML节点
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="RootNodeName">根节点名称</param>
        /// <param name="UpDateKey">修改数据的条件属性</param>
        /// <param name="UpdateKeyValue">修改数据的条件属性值</param>
        /// <param name="Keys">修改后的属性名集合</param>
        /// <param name="KeyValues">修改后的属性扥对应的值</param>
        /// <returns>true:修改成功 ；false:修改失败</returns>
        public static bool UpdateElement(string XmlPath, string RootNodeName, string UpDateKey, string UpdateKeyValue, string[] Keys, string[] KeyValues)
        {
            try
            {
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.XmlResolver = null;
                    string xmlFile = Utils.GetMapPath(XmlPath);
                    xmldoc.Load(xmlFile);
                    // The selected node's direct children are scanned. A non-element child makes
                    // the cast throw, so the catch returns false and nothing is saved.
                    foreach (XmlNode n in xmldoc.SelectSingleNode(RootNodeName).ChildNodes)
                    {
                        XmlElement xe = (XmlElement)n;

                        // There is no break, so every child whose attribute equals UpdateKeyValue
                        // is updated; DeleteNode, by contrast, stops at the first match.
                        if (xe.GetAttribute(UpDateKey) == UpdateKeyValue)
                        {
                            for (int i = 0; i < Keys.Length; i++)
                            {
                                // SetAttribute replaces an existing value or adds the attribute,
                                // and Keys pairs with KeyValues by index as in AddElement.
                                xe.SetAttribute(Keys[i], KeyValues[i]);
                            }

                        }
                    }
                    // The file is saved and true is returned even when no child matched.
                    xmldoc.Save(xmlFile);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
                return false;
            }
        }


        /// <summary>
        /// 修改XML节点
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="arr">Key为节点名，Value为修改后的值</param>
        /// <returns></returns>
        public static bool updateXml(string XmlPath, Dictionary<string, string> arr)
        {
            bool saved = false;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                // XmlPath is loaded as given, without Utils.GetMapPath, so it must already be a
                // path or URI that XmlDocument.Load can open.
                xmldoc.Load(XmlPath);

                XmlElement root = xmldoc.DocumentElement;

                foreach (KeyValuePair<string, string> entry in arr)
                {
                    // Each key is an XPath relative to the document element, e.g. "site/title"
                    // under <config>. A key matching nothing is skipped silently, while one
                    // selecting an attribute makes the cast throw, so false is returned and
                    // nothing is saved.
                    XmlElement xmlnode = (XmlElement)root.SelectSingleNode(entry.Key);
                    if (xmlnode != null)
                    {
                        // Setting InnerText replaces all of the element's children with one text
                        // node.
                        xmlnode.InnerText = entry.Value;
                    }
                }
                xmldoc.Save(XmlPath);
                saved = true;
            }
            catch (Exception ex)
            {
                Err.ErrString = ex.ToString();
            }
            return saved;
        }

        /// <summary>
        /// 修改XML文件中节点的文本内容
        /// </summary>
        /// <param name="XmlPath">XML文件路径</param>
        /// <param name="XPath">节点名</param>
        /// <param name="Key">节点的属性或者子节点的属性值</param>
        /// <param name="IsNodes">Key是否是节点的属性|子节点的属性</param>
        /// <returns></returns>
        public static bool updateXml(string XmlPath, string XPath, Dictionary<string, string> Key, bool IsNodes)
        {
            bool saved = false;
            try
            {
                string xmlpath = Utils.GetMapPath(XmlPath);
                
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(xmlpath);
                // Save below runs even if the XPath matched nothing, so true is returned without
                // any change.
                XmlNode parentnode = xmldoc.SelectSingleNode(XPath);
                if (parentnode != null)
                {
                    //如果Key是节点的子节点属性
                    if (IsNodes)
                    {
                        XmlNodeList childnodes = parentnode.ChildNodes;
                        foreach (KeyValuePair<string, string> entry in Key)
                        {
                            foreach (XmlNode xmlnode in childnodes)
                            {
                                // Because of the break, only the first child with the entry's name
                                // is changed, and keys with no matching child are ignored. Setting
                                // InnerText replaces that child's own children.
                                if (xmlnode.Name == entry.Key)
                                {
                                    xmlnode.InnerText = entry.Value;
                                    break;
                                }
                            }
                        }
                    }//如果Key是XML节点的属性
                    else
                    {
                        foreach (KeyValuePair<string, string> entry in Key)
                        {
                            // "Text" mirrors the key readXmlAttr uses for inner text, so its
                            // dictionary can be edited and passed back here. Other keys become
                            // attributes, added when absent, and a non-element node at XPath makes
                            // the cast throw, so false is returned.
                            if (entry.Key == "Text")
                            {
                                parentnode.InnerText = entry.Value;
                            }
                            else
                            {
                                ((XmlElement)parentnode).SetAttribute(entry.Key, entry.Value);
                            }
                        }
                    }
                    
                }
                xmldoc.Save(xmlpath);
                saved = true;
            }
            catch (Exception es)
            {
                Err.ErrString = es.ToString();
            }
            return saved;
        }

        #endregion
    }
}
