/*
 * Runs a fixed dialog that shows a source and a target XML file as two trees and lets the user
 * drag source nodes onto target nodes to record mappings. Each mapping is kept in nodeMappings,
 * with the target node's FullPath as key and the source node's FullPath as value, and tree icons
 * switch between image 0 and image 1 to show which nodes take part. On Load the SourceXML and
 * TargetXML paths set by the caller are rewritten as UTF-8 and loaded into the trees. On Ok the
 * mappings are saved with SoapFormatter to MappingFileName and written again as a .lsp list, and
 * each mapped source value that is found is passed on through CopyAttribute. BuildXSL turns the
 * same collection into an XSLT stylesheet whose template is the target document, with each mapped
 * node wrapped in a for-each loop.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace XSLBuilder
{
	/// <summary>
	/// Most event handlers catch every exception and write its message and stack trace to rtxtTrace
	/// at severity 5. That box lives in pnlMainBottom, which InitializeComponent creates hidden, so
	/// such failures show nothing on screen unless the panel is made visible.
	/// </summary>
	public class XSLMapper : System.Windows.Forms.Form
	{
		
		#region "Class Variables"
		
		/// <summary>
		/// Path of the loaded source file. LoadSourceXML sets it even when the file is missing, and
		/// it is reused to reload the tree and to save the mapping file.
		/// </summary>
		private string m_SourceXMLFilePath;
		private string m_TargetXMLFilePath;
		/// <summary>
		/// Prefix and namespace URI of the source root element. BuildXSL declares them on the
		/// stylesheet and in its XPath namespace manager only when the prefix is non-empty.
		/// </summary>
		private string m_SourceXMLPrefix;
		private string m_SourceXMLNameSpaceURI;
		/// <summary>
		/// Same pair for the target root element, used by BuildXSL under the same non-empty rule.
		/// </summary>
		private string m_TargetXMLPrefix;
		private string m_TargetXMLNameSpaceURI;
		/// <summary>
		/// Prefix and URI given to every element that BuildXSL creates in the XSLT namespace.
		/// </summary>
		private string _xslPrefix;
		private string _nsPrefix;
		private string _xslNameSpaceURI;
		/// <summary>
		/// Mapping store: the key is a target TreeNode.FullPath and the value is a source FullPath.
		/// Assigning through the indexer replaces, so each target holds one source. SaveMappings
		/// appends two file-path entries to this same object.
		/// </summary>
		private NameValueCollection nodeMappings;
		/// <summary>
		/// Set whenever mappings change; only tbcXSLEditor_SelectedIndexChanged clears it.
		/// </summary>
		private bool _MappingChanged;
		private bool IsDropped;
		private bool IsNodeClicked;
		/// <summary>
		/// Source XML path supplied by the caller; XSLMapper_Load rewrites that file as UTF-8
		/// before loading it.
		/// </summary>
		private string sourceXML;
		private string targetXML;
		/// <summary>
		/// Path of the .mapg file that Ok writes; the .lsp path is derived from it.
		/// </summary>
		private string saveMappingFile;
		/// <summary>
		/// Value of the first attribute on the source root element, read in LoadSourceXML.
		/// </summary>
		private string sourceHandle;
		/// <summary>
		/// Value of the first attribute on the target root element; SaveMappingsAsLisp passes it to
		/// CopyAttribute.
		/// </summary>
		private string targetHandle;
		
		#endregion 
				
		/// <summary>
		/// The Load handler and the XSLT constants are set before InitializeComponent runs. Its
		/// property assignments then wire the control events through the property setters.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]public XSLMapper()
		{
			Load += new System.EventHandler(XSLMapper_Load);
			_xslPrefix = "xsl";
			_nsPrefix = "xmlns";
			_xslNameSpaceURI = "http://www.w3.org/1999/XSL/Transform";
			nodeMappings = new NameValueCollection();
			InitializeComponent();
		}
		/// <summary>
		/// Disposes the component container, which owns ImageList1; base.Dispose releases the
		/// controls.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()] protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// The setter detaches btnCancel_Click from the old button before attaching it to the new
		/// one, so a reassigned button keeps exactly one subscription. Removal works because
		/// delegates for the same method on the same instance compare equal. Synchronized locks on
		/// the form during the swap; the setters below follow the same pattern.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.Button btnCancel
		{
			get { return _btnCancel; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set
			{
				System.EventHandler clickHandler = btnCancel_Click;
				if (_btnCancel != null)
                {
					_btnCancel.Click -= clickHandler;
                }
				_btnCancel = value;
				if (_btnCancel != null)
                {
					_btnCancel.Click += clickHandler;
                }
			}
		}
		
		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.Button btnOK
		{
			get { return _btnOK; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set
			{
				System.EventHandler clickHandler = btnOK_Click;
				if (_btnOK != null)
                {
					_btnOK.Click -= clickHandler;
                }
				_btnOK = value;
				if (_btnOK != null)
                {
					_btnOK.Click += clickHandler;
                }
			}
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.TabControl tbcXSLEditor
		{
			get { return _tbcXSLEditor; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set
			{
				System.EventHandler selectedIndexChangedHandler = tbcXSLEditor_SelectedIndexChanged;
				if (_tbcXSLEditor != null)
				{
					_tbcXSLEditor.SelectedIndexChanged -= selectedIndexChangedHandler;
				}
				_tbcXSLEditor = value;
				if (_tbcXSLEditor != null)
				{
					_tbcXSLEditor.SelectedIndexChanged += selectedIndexChangedHandler;
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.TabPage tbpXSLMapper
		{
			get { return _tbpXSLMapper; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _tbpXSLMapper = value; }
		}

		/// <summary>
		/// Source tree wiring: ItemDrag starts a drag of the node, and DragEnter accepts TreeNode
		/// data.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.TreeView tvSourceXML
		{
			get { return _tvSourceXML; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set
			{
				System.Windows.Forms.ItemDragEventHandler itemDragHandler = tvSourceXML_ItemDrag;
				System.Windows.Forms.DragEventHandler dragEnterHandler = tvSourceXML_DragEnter;
				if (_tvSourceXML != null)
				{
					_tvSourceXML.ItemDrag -= itemDragHandler;
					_tvSourceXML.DragEnter -= dragEnterHandler;
				}
				_tvSourceXML = value;
				if (_tvSourceXML != null)
				{
					_tvSourceXML.ItemDrag += itemDragHandler;
					_tvSourceXML.DragEnter += dragEnterHandler;
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.ContextMenu cntxtMnuTargetTree
		{
			get { return _cntxtMnuTargetTree; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _cntxtMnuTargetTree = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.MenuItem cmnuItemRemove
		{
			get { return _cmnuItemRemove; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set
			{
				System.EventHandler clickHandler = cmnuItemRemove_Click;
				if (_cmnuItemRemove != null)
				{
					_cmnuItemRemove.Click -= clickHandler;
				}
				_cmnuItemRemove = value;
				if (_cmnuItemRemove != null)
				{
					_cmnuItemRemove.Click += clickHandler;
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.MenuItem mnuItemRemoveAllMap
		{
			get { return _mnuItemRemoveAllMap; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set
			{
				System.EventHandler clickHandler = mnuItemRemoveAllMap_Click;
				if (_mnuItemRemoveAllMap != null)
				{
					_mnuItemRemoveAllMap.Click -= clickHandler;
				}
				_mnuItemRemoveAllMap = value;
				if (_mnuItemRemoveAllMap != null)
				{
					_mnuItemRemoveAllMap.Click += clickHandler;
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.OpenFileDialog OpenFileDlgXML
		{
			get { return _OpenFileDlgXML; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _OpenFileDlgXML = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.SaveFileDialog SaveFileDlgXSL
		{
			get { return _SaveFileDlgXSL; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _SaveFileDlgXSL = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.Panel pnlLeft
		{
			get { return _pnlLeft; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _pnlLeft = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.Panel pnlRight
		{
			get { return _pnlRight; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _pnlRight = value; }
		}

		/// <summary>
		/// Target tree wiring: DragOver picks the drop node, DragDrop records the mapping, and
		/// MouseUp shows the mapped source node.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.TreeView tvTargetXML
		{
			get { return _tvTargetXML; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set
			{
				System.Windows.Forms.DragEventHandler dragOverHandler = tvTargetXML_DragOver;
				System.Windows.Forms.DragEventHandler dragDropHandler = tvTargetXML_DragDrop;
				System.Windows.Forms.MouseEventHandler mouseUpHandler = tvTargetXML_MouseUp;
				if (_tvTargetXML != null)
				{
					_tvTargetXML.DragOver -= dragOverHandler;
					_tvTargetXML.DragDrop -= dragDropHandler;
					_tvTargetXML.MouseUp -= mouseUpHandler;
				}
				_tvTargetXML = value;
				if (_tvTargetXML != null)
				{
					_tvTargetXML.DragOver += dragOverHandler;
					_tvTargetXML.DragDrop += dragDropHandler;
					_tvTargetXML.MouseUp += mouseUpHandler;
				}
			}
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.Splitter Splitter1
		{
			get { return _Splitter1; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _Splitter1 = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.Splitter Splitter2
		{
			get { return _Splitter2; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _Splitter2 = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.Panel pnlMainBottom
		{
			get { return _pnlMainBottom; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _pnlMainBottom = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.RichTextBox rtxtTrace
		{
			get { return _rtxtTrace; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _rtxtTrace = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.Panel pnlMainFill
		{
			get { return _pnlMainFill; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _pnlMainFill = value; }
		}

		[System.Diagnostics.DebuggerNonUserCode()]internal virtual System.Windows.Forms.ImageList ImageList1
		{
			get { return _ImageList1; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] set { _ImageList1 = value; }
		}
		
		/// <summary>
		/// Builds the controls, and each assignment through a property runs its setter and so wires
		/// that control's events. The ImageList comes from the form resources; the tree code uses
		/// image 0 for unmapped nodes and image 1 for mapped ones. ControlBox is off, so the title
		/// bar has no close button.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XSLMapper));
			tbcXSLEditor = new System.Windows.Forms.TabControl();
			tbpXSLMapper = new System.Windows.Forms.TabPage();
			Splitter1 = new System.Windows.Forms.Splitter();
			pnlRight = new System.Windows.Forms.Panel();
			tvTargetXML = new System.Windows.Forms.TreeView();
			cntxtMnuTargetTree = new System.Windows.Forms.ContextMenu();
			cmnuItemRemove = new System.Windows.Forms.MenuItem();
			mnuItemRemoveAllMap = new System.Windows.Forms.MenuItem();
			ImageList1 = new System.Windows.Forms.ImageList(components);
			pnlLeft = new System.Windows.Forms.Panel();
			tvSourceXML = new System.Windows.Forms.TreeView();
			OpenFileDlgXML = new System.Windows.Forms.OpenFileDialog();
			SaveFileDlgXSL = new System.Windows.Forms.SaveFileDialog();
			pnlMainBottom = new System.Windows.Forms.Panel();
			rtxtTrace = new System.Windows.Forms.RichTextBox();
			Splitter2 = new System.Windows.Forms.Splitter();
			pnlMainFill = new System.Windows.Forms.Panel();
			btnCancel = new System.Windows.Forms.Button();
			btnOK = new System.Windows.Forms.Button();
			_tbcXSLEditor.SuspendLayout();
			_tbpXSLMapper.SuspendLayout();
			_pnlRight.SuspendLayout();
			_pnlLeft.SuspendLayout();
			_pnlMainBottom.SuspendLayout();
			_pnlMainFill.SuspendLayout();
			SuspendLayout();
			//
			//tbcXSLEditor
			//
			_tbcXSLEditor.Controls.Add(_tbpXSLMapper);
			_tbcXSLEditor.Location = new System.Drawing.Point(0, 0);
			_tbcXSLEditor.Name = "tbcXSLEditor";
			_tbcXSLEditor.SelectedIndex = 0;
			_tbcXSLEditor.Size = new System.Drawing.Size(658, 352);
			_tbcXSLEditor.TabIndex = 3;
			//
			//tbpXSLMapper
			//
			_tbpXSLMapper.BackColor = System.Drawing.Color.SlateGray;
			_tbpXSLMapper.Controls.Add(_Splitter1);
			_tbpXSLMapper.Controls.Add(_pnlRight);
			_tbpXSLMapper.Controls.Add(_pnlLeft);
			_tbpXSLMapper.Location = new System.Drawing.Point(4, 22);
			_tbpXSLMapper.Name = "tbpXSLMapper";
			_tbpXSLMapper.Size = new System.Drawing.Size(650, 326);
			_tbpXSLMapper.TabIndex = 0;
			_tbpXSLMapper.Text = "Mapper";
			//
			//Splitter1
			//
			_Splitter1.Location = new System.Drawing.Point(296, 0);
			_Splitter1.Name = "Splitter1";
			_Splitter1.Size = new System.Drawing.Size(3, 326);
			_Splitter1.TabIndex = 6;
			_Splitter1.TabStop = false;
			//
			//pnlRight
			//
			_pnlRight.Controls.Add(_tvTargetXML);
			_pnlRight.Dock = System.Windows.Forms.DockStyle.Fill;
			_pnlRight.Location = new System.Drawing.Point(296, 0);
			_pnlRight.Name = "pnlRight";
			_pnlRight.Size = new System.Drawing.Size(354, 326);
			_pnlRight.TabIndex = 5;
			//
			//tvTargetXML
			//
			_tvTargetXML.ContextMenu = _cntxtMnuTargetTree;
			_tvTargetXML.Dock = System.Windows.Forms.DockStyle.Fill;
			_tvTargetXML.ImageIndex = 0;
			_tvTargetXML.ImageList = _ImageList1;
			_tvTargetXML.Location = new System.Drawing.Point(0, 0);
			_tvTargetXML.Name = "tvTargetXML";
			_tvTargetXML.SelectedImageIndex = 0;
			_tvTargetXML.Size = new System.Drawing.Size(354, 326);
			_tvTargetXML.TabIndex = 4;
			//
			//cntxtMnuTargetTree
			//
			_cntxtMnuTargetTree.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {_cmnuItemRemove, _mnuItemRemoveAllMap});
			//
			//cmnuItemRemove
			//
			_cmnuItemRemove.Index = 0;
			_cmnuItemRemove.Text = "Remove Maping";
			//
			//mnuItemRemoveAllMap
			//
			_mnuItemRemoveAllMap.Index = 1;
			_mnuItemRemoveAllMap.Text = "Remove All Mappings";
			//
			//ImageList1
			//
			_ImageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageList1.ImageStream")));
			_ImageList1.TransparentColor = System.Drawing.Color.Transparent;
			_ImageList1.Images.SetKeyName(0, "");
			_ImageList1.Images.SetKeyName(1, "");
			_ImageList1.Images.SetKeyName(2, "");
			_ImageList1.Images.SetKeyName(3, "");
			_ImageList1.Images.SetKeyName(4, "");
			//
			//pnlLeft
			//
			_pnlLeft.Controls.Add(_tvSourceXML);
			_pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			_pnlLeft.Location = new System.Drawing.Point(0, 0);
			_pnlLeft.Name = "pnlLeft";
			_pnlLeft.Size = new System.Drawing.Size(296, 326);
			_pnlLeft.TabIndex = 4;
			//
			//tvSourceXML
			//
			_tvSourceXML.Dock = System.Windows.Forms.DockStyle.Fill;
			_tvSourceXML.ImageIndex = 0;
			_tvSourceXML.ImageList = _ImageList1;
			_tvSourceXML.Location = new System.Drawing.Point(0, 0);
			_tvSourceXML.Name = "tvSourceXML";
			_tvSourceXML.SelectedImageIndex = 0;
			_tvSourceXML.Size = new System.Drawing.Size(296, 326);
			_tvSourceXML.TabIndex = 2;
			//
			//OpenFileDlgXML
			//
			_OpenFileDlgXML.Filter = "XML files|*.xml";
			//
			//SaveFileDlgXSL
			//
			_SaveFileDlgXSL.Filter = "XSL files|*.xsl";
			//
			//pnlMainBottom
			//
			_pnlMainBottom.Controls.Add(_rtxtTrace);
			_pnlMainBottom.Location = new System.Drawing.Point(0, 280);
			_pnlMainBottom.Name = "pnlMainBottom";
			_pnlMainBottom.Size = new System.Drawing.Size(658, 104);
			_pnlMainBottom.TabIndex = 5;
			_pnlMainBottom.Visible = false;
			//
			//rtxtTrace
			//
			_rtxtTrace.Dock = System.Windows.Forms.DockStyle.Fill;
			_rtxtTrace.Location = new System.Drawing.Point(0, 0);
			_rtxtTrace.Name = "rtxtTrace";
			_rtxtTrace.Size = new System.Drawing.Size(658, 104);
			_rtxtTrace.TabIndex = 0;
			_rtxtTrace.Text = "";
			//
			//Splitter2
			//
			_Splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
			_Splitter2.Location = new System.Drawing.Point(0, 381);
			_Splitter2.Name = "Splitter2";
			_Splitter2.Size = new System.Drawing.Size(658, 3);
			_Splitter2.TabIndex = 6;
			_Splitter2.TabStop = false;
			//
			//pnlMainFill
			//
			_pnlMainFill.Controls.Add(_btnCancel);
			_pnlMainFill.Controls.Add(_btnOK);
			_pnlMainFill.Controls.Add(_tbcXSLEditor);
			_pnlMainFill.Dock = System.Windows.Forms.DockStyle.Fill;
			_pnlMainFill.Location = new System.Drawing.Point(0, 0);
			_pnlMainFill.Name = "pnlMainFill";
			_pnlMainFill.Size = new System.Drawing.Size(658, 381);
			_pnlMainFill.TabIndex = 7;
			//
			//btnCancel
			//
			_btnCancel.Location = new System.Drawing.Point(499, 354);
			_btnCancel.Name = "btnCancel";
			_btnCancel.Size = new System.Drawing.Size(75, 23);
			_btnCancel.TabIndex = 5;
			_btnCancel.Text = "Cancel";
			_btnCancel.UseVisualStyleBackColor = true;
			//
			//btnOK
			//
			_btnOK.Location = new System.Drawing.Point(580, 354);
			_btnOK.Name = "btnOK";
			_btnOK.Size = new System.Drawing.Size(75, 23);
			_btnOK.TabIndex = 4;
			_btnOK.Text = "Ok";
			_btnOK.UseVisualStyleBackColor = true;
			//
			//XSLMapper
			//
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(658, 384);
			ControlBox = false;
			Controls.Add(_pnlMainFill);
			Controls.Add(_Splitter2);
			Controls.Add(_pnlMainBottom);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			Name = "XSLMapper";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "Attribute Mapping";
			_tbcXSLEditor.ResumeLayout(false);
			_tbpXSLMapper.ResumeLayout(false);
			_pnlRight.ResumeLayout(false);
			_pnlLeft.ResumeLayout(false);
			_pnlMainBottom.ResumeLayout(false);
			_pnlMainFill.ResumeLayout(false);
			ResumeLayout(false);

		}
		
		private System.Windows.Forms.Button _btnCancel;
		
		private System.Windows.Forms.Button _btnOK;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl _tbcXSLEditor;
		private System.Windows.Forms.TabPage _tbpXSLMapper;
		private System.Windows.Forms.TreeView _tvSourceXML;
		private System.Windows.Forms.ContextMenu _cntxtMnuTargetTree;
		private System.Windows.Forms.MenuItem _cmnuItemRemove;
		private System.Windows.Forms.MenuItem _mnuItemRemoveAllMap;
		private System.Windows.Forms.OpenFileDialog _OpenFileDlgXML;
		private System.Windows.Forms.SaveFileDialog _SaveFileDlgXSL;
		private System.Windows.Forms.Panel _pnlLeft;
		private System.Windows.Forms.Panel _pnlRight;
		private System.Windows.Forms.TreeView _tvTargetXML;
		private System.Windows.Forms.Splitter _Splitter1;
		private System.Windows.Forms.Splitter _Splitter2;
		private System.Windows.Forms.Panel _pnlMainBottom;
		private System.Windows.Forms.RichTextBox _rtxtTrace;
		private System.Windows.Forms.Panel _pnlMainFill;
		private System.Windows.Forms.ImageList _ImageList1;

		#region Functions

		#region XML and XslDocument Loading Functions

		/// <summary>
		/// Reads filePath into a new XmlDocument with XmlResolver null, so no external resources
		/// are resolved, and then rebuilds trv from scratch. Because the nodes are replaced, icons
		/// and selection from earlier mappings are lost. The document is returned so callers can
		/// read the root's prefix, namespace and attributes.
		/// </summary>
		private XmlDocument LoadTreeViewFromXmlDoc(string filePath, TreeView trv)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(filePath);
			trv.Nodes.Clear();
			AddTreeViewChildNodes(trv.Nodes, xmlDoc);
			return xmlDoc;
		}

		/// <summary>
		/// Adds one tree node per child element, depth first, and skips text, comment and other
		/// non-element nodes. The node texts become the segments of FullPath, which nodeMappings
		/// stores and GetMappedNode walks, so changing the text rule changes every saved path.
		/// </summary>
		private void AddTreeViewChildNodes(TreeNodeCollection parent_nodes, XmlNode xml_node)
		{
			foreach (XmlNode child_xml_node in xml_node.ChildNodes)
			{
				if (child_xml_node.NodeType == XmlNodeType.Element)
				{
					//Create a node for each XML element
					TreeNode child_tree_node;
					//Source and Target nodes show their name and second attribute, all other nodes show their first attribute
					if (child_xml_node.Name.ToLower() != "source" & child_xml_node.Name.ToLower() != "target")
					{
						// The name test is case-insensitive. Every other element needs at least
						// one attribute, and the value of its first attribute becomes the node
						// text, e.g. <Item a="X" b="Y"> shows as X.
						child_tree_node = parent_nodes.Add(child_xml_node.Attributes[0].Value);
					}
					else
					{
						// Source and Target elements need two attributes: <Source h="1" n="S">
						// shows as Source:S, keeping the element's own spelling of its name.
						child_tree_node = parent_nodes.Add(child_xml_node.Name + ":" + child_xml_node.Attributes[1].Value);
					}
					//Create nodes for this node's child XML elements
					child_tree_node.ImageIndex = 0;
					AddTreeViewChildNodes(child_tree_node.Nodes, child_xml_node);
					//Make sure the node is visible
					if (child_tree_node.Nodes.Count == 0)
					{
						// EnsureVisible expands every ancestor, so calling it on each leaf leaves
						// the whole tree expanded.
						child_tree_node.EnsureVisible();
					}
				}
			}
		}


		#endregion

		#region Drag and drop events and functions

		/// <summary>
		/// Chooses the node under the pointer and makes it the tree's SelectedNode, which DragDrop
		/// then uses as the target; a pointer over empty space selects null. Walking up the parents
		/// refuses a drop on the dragged node or on one of its descendants. A node dragged from the
		/// source tree is never an ancestor of a target node, so such drags get Copy.
		/// </summary>
		private void tvTargetXML_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			//Verify that the data has the correct format
			try
			{
				if (!e.Data.GetDataPresent("System.Windows.Forms.TreeNode", true))
				{
					return;
				}

				//Find the target node under the drop point
				TreeView trv = (TreeView)sender;
				// DragEventArgs gives screen coordinates, but GetNodeAt needs client coordinates.
				Point targetPoint = trv.PointToClient(new Point(e.X, e.Y));
				TreeNode targetNode = trv.GetNodeAt(targetPoint);

				//Determine if the target node is not the same as the source node
				if ((object)trv != targetNode)
				{
					//Make the target node active
					trv.SelectedNode = targetNode;
					//Determine if this target node is not a child node of the source node
					TreeNode sourceNode = ((TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode"));
					while (targetNode != null)
					{
						if (targetNode == sourceNode)
						{
							e.Effect = DragDropEffects.None;
							return;
						}
						targetNode = targetNode.Parent;
					}
				}
				//Supports copying
				e.Effect = DragDropEffects.Copy;
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// Reads the target from SelectedNode as set by DragOver, recolors both nodes with image 1
		/// and stores the FullPath pair. The icons change before the mapping is stored, so if
		/// either node is null the exception reaches the catch and no mapping is added.
		/// </summary>
		private void tvTargetXML_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				
				//Verify that the node is passed in
				if (!e.Data.GetDataPresent("System.Windows.Forms.TreeNode", true))
				{
					return;
				}
				
				//Get the source and target nodes
				TreeView trv = (TreeView)sender;
				TreeNode sourceNode = ((TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode"));
				TreeNode targetNode = trv.SelectedNode;
				ChangeSourceNodeIcon(sourceNode);
				ChangeTargetNodeIcon(targetNode);
				//Collect all the mappings
				AddNewMapping(sourceNode.FullPath, targetNode.FullPath);

			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// DoDragDrop wraps the TreeNode in a data object under its type's full name, which is the
		/// format the DragEnter, DragOver and DragDrop handlers test for. Only Copy is allowed.
		/// </summary>
		private void tvSourceXML_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			try
			{
				
				//Provide a drag-and-drop operation that uses the TV item
				DoDragDrop(e.Item, DragDropEffects.Copy);
				
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// Dragging back over the source tree selects the dragged node there and clears IsDropped,
		/// which AddNewMapping sets.
		/// </summary>
		private void tvSourceXML_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				IsDropped = false;
				//Verify that this is a valid type before accepting it
				if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", true))
				{
					//Set the source node in the TV
					TreeNode srcNode = ((TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode"));
					tvSourceXML.SelectedNode = srcNode;
					e.Effect = DragDropEffects.Copy;
				}
				else
				{
					e.Effect = DragDropEffects.None;
				}

			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// Clicking a target node looks up its FullPath and selects the mapped source node. An
		/// unmapped node selects the first source root instead. A mapped path that no longer
		/// resolves leaves the source selection unchanged.
		/// </summary>
		private void tvTargetXML_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				
				TreeNode selectedNode = tvTargetXML.GetNodeAt(e.X, e.Y);
				if ((selectedNode != null))
				{
					//Select node as maped if node has a corresponding source node
					if ((nodeMappings[selectedNode.FullPath] != null))
					{
						TreeNode lSelectedNode = GetMappedNode(tvSourceXML, nodeMappings[selectedNode.FullPath]);
						if ((lSelectedNode != null))
						{
							tvSourceXML.SelectedNode = lSelectedNode;
							tvSourceXML.SelectedNode.EnsureVisible();
						}
					}
					else
					{
						tvSourceXML.SelectedNode = tvSourceXML.Nodes[0];
					}
				}
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		#endregion

		#region Menu item click events

		/// <summary>
		/// Any dialog result other than Cancel writes the BuildXSL output to the chosen file and
		/// replaces an existing one. StreamWriter's default encoding is UTF-8 without a byte order
		/// mark.
		/// </summary>
		private void mnuItemSaveXSL_Click(object sender, System.EventArgs e)
		{
			try
			{
				//Start a save file dialog to save the XSLT file
				SaveFileDlgXSL.Filter = "XSL Files(*.XSL)|*.xsl";
				DialogResult result = SaveFileDlgXSL.ShowDialog();
				if (!(result == DialogResult.Cancel))
				{
					string xsl = BuildXSL();
					StreamWriter writer = new StreamWriter(File.Create(SaveFileDlgXSL.FileName));
					writer.Write(xsl);
					writer.Flush();
					writer.Close();
				}
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// Reads the mapped source path before removing the key; an unmapped node yields null and
		/// nothing changes. Both icons go back to image 0, the source icon first, so a source path
		/// that no longer resolves throws there and the mapping stays.
		/// </summary>
		private void cmnuItemRemove_Click(object sender, System.EventArgs e)
		{
			try
			{
				//Find the selected node first
				string srcPath = nodeMappings.Get(tvTargetXML.SelectedNode.FullPath);
				if (!string.IsNullOrEmpty(srcPath))
				{
					ChangeSourceNodeIcon(GetMappedNode(tvSourceXML, srcPath),0);
					ChangeTargetNodeIcon(tvTargetXML.SelectedNode,0);
					nodeMappings.Remove(tvTargetXML.SelectedNode.FullPath);
					_MappingChanged = true;
				}

			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// Reloading both files rebuilds the trees, which resets every icon to image 0 without
		/// walking the old mappings.
		/// </summary>
		private void mnuItemRemoveAllMap_Click(object sender, System.EventArgs e)
		{
			try
			{
				ClearMappings();
				LoadTreeViewFromXmlDoc(m_SourceXMLFilePath, tvSourceXML);
				LoadTreeViewFromXmlDoc(m_TargetXMLFilePath, tvTargetXML);
				_MappingChanged = true;
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// The target tree is reloaded only when mappings exist and a target path is known, which
		/// clears their icons. This check has to run before ClearMappings empties the collection.
		/// </summary>
		private void mnuItmSourceXml_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDlgXML.Filter = "XML files(*.xml)|*.xml";
				DialogResult dr = OpenFileDlgXML.ShowDialog();
				if (dr == DialogResult.OK)
				{
					LoadSourceXML(OpenFileDlgXML.FileName);
					if (nodeMappings.Count > 0 & !string.IsNullOrEmpty(m_TargetXMLFilePath))	LoadTargetXML(m_TargetXMLFilePath);
					ClearMappings();
				}
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// Mirrors the source case: the source tree is reloaded when mappings exist, before they
		/// are cleared.
		/// </summary>
		private void mnuItmTargetXml_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDlgXML.Filter = "XML files(*.xml)|*.xml";
				DialogResult dr = OpenFileDlgXML.ShowDialog();
				if (dr == DialogResult.OK)
				{
					LoadTargetXML(OpenFileDlgXML.FileName);
					if (nodeMappings.Count > 0 & !string.IsNullOrEmpty(m_SourceXMLFilePath)) LoadSourceXML(m_SourceXMLFilePath);
					ClearMappings();
				}
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// Application.Exit closes every open form of the application, not only this dialog.
		/// </summary>
		private void mnuItmExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Reuses the XSL save dialog with a .mapg filter; only OK saves.
		/// </summary>
		private void mnuItemSaveMappg_Click(object sender, System.EventArgs e)
		{
			try
			{
				//start a dlg and save the mapping file
				SaveFileDlgXSL.Filter = "Mapping Files(*.mapg)|*.mapg";
				DialogResult dr = SaveFileDlgXSL.ShowDialog();
				if (dr == DialogResult.OK) SaveMappings(SaveFileDlgXSL.FileName);
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// LoadMappings also reloads both trees from the paths stored in the file, and
		/// ChangeNodeIcon then marks the mapped nodes on those fresh trees. If loading fails, the
		/// current collection comes back and is recolored.
		/// </summary>
		private void mnuLoadMappg_Click(object sender, System.EventArgs e)
		{
			
			//load mappings from the mapping file
			try
			{
				OpenFileDlgXML.Filter = "Mapping Files(*.mapg)|*.mapg";
				DialogResult dr = OpenFileDlgXML.ShowDialog();
				if (dr == DialogResult.OK)
				{
					Trace("Opening mapping file :" + OpenFileDlgXML.FileName, 2);
					nodeMappings = LoadMappings(OpenFileDlgXML.FileName);
					ChangeNodeIcon();
					_MappingChanged = true;
				}
			} catch(Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		#endregion
		

		#region Load , Initialize & Default Functions

		/// <summary>
		/// With HideSelection off, a tree keeps its selected node highlighted while the other tree
		/// has focus. This keeps the source selection made from a click on the target tree visible.
		/// </summary>
		private void InitValues()
		{
			//Enable drag and drop on both trees and keep their selection visible
			tvSourceXML.AllowDrop = true;
			tvSourceXML.HideSelection = false;
			tvTargetXML.AllowDrop = true;
			tvTargetXML.HideSelection = false;
		}

		/// <summary>
		/// Indexer assignment replaces any earlier source for the same target: dropping A and then
		/// B on T leaves T mapped to B. A single source may still map to many targets.
		/// </summary>
		private void AddNewMapping(string sourcePath, string targetPath)
		{
			//collect all mappings in a NameValueCollection
			nodeMappings[targetPath] = sourcePath;
			IsDropped = true;
			_MappingChanged = true;
		}

		private void ClearMappings()
		{
			nodeMappings.Clear();
		}

		#endregion

		/// <summary>
		/// Records the path before the existence check, so a missing file still becomes
		/// m_SourceXMLFilePath while the tree keeps its old nodes. The root element needs at least
		/// one attribute, whose value becomes sourceHandle.
		/// </summary>
		private void LoadSourceXML(string filePath)
		{
			//Set instance variables as soon as a new file is loaded
			m_SourceXMLFilePath = filePath;
			Trace("Loading source XML :" + m_SourceXMLFilePath, 2);
			if (File.Exists(filePath))
			{
				XmlDocument xmlDoc = LoadTreeViewFromXmlDoc(m_SourceXMLFilePath, tvSourceXML);
				m_SourceXMLPrefix = xmlDoc.DocumentElement.Prefix;
				m_SourceXMLNameSpaceURI = xmlDoc.DocumentElement.NamespaceURI;
				sourceHandle = xmlDoc.DocumentElement.Attributes[0].Value;
			}
			else
			{
				Trace("File not found: " + m_SourceXMLFilePath, 5);
			}
		}

		/// <summary>
		/// Follows the same steps for the target; targetHandle is what SaveMappingsAsLisp passes to
		/// CopyAttribute.
		/// </summary>
		private void LoadTargetXML(string filePath)
		{
			//Set instance variables as soon as a new file is loaded
			m_TargetXMLFilePath = filePath;
			Trace("Loading target XML :" + m_TargetXMLFilePath, 2);
			if (File.Exists(filePath))
			{
				XmlDocument xmlDoc = LoadTreeViewFromXmlDoc(m_TargetXMLFilePath, tvTargetXML);
				m_TargetXMLPrefix = xmlDoc.DocumentElement.Prefix;
				m_TargetXMLNameSpaceURI = xmlDoc.DocumentElement.NamespaceURI;
				targetHandle = xmlDoc.DocumentElement.Attributes[0].Value;
			}
			else
			{
				Trace("File not found: " + m_TargetXMLFilePath, 5);
			}
		}
		
		/// <summary>
		/// A colorType of 0 sets image 0 (unmapped), and any other value, including the default 1,
		/// sets image 1. SelectedImageIndex is set as well, otherwise a selected node would show
		/// the tree's default image.
		/// </summary>
		private void ChangeSourceNodeIcon(TreeNode sourceNode, int colorType = 1)
		{
			if ((colorType == 0))
			{
				sourceNode.ImageIndex = 0;
				sourceNode.SelectedImageIndex = 0;
			}
			else
			{
				sourceNode.ImageIndex = 1;
				sourceNode.SelectedImageIndex = 1;
			}
		}

		/// <summary>
		/// Applies the same rule to target nodes.
		/// </summary>
		private void ChangeTargetNodeIcon(TreeNode targetNode, int colorType = 1)
		{
			if ((colorType == 0))
			{
				targetNode.ImageIndex = 0;
				targetNode.SelectedImageIndex = 0;
			}
			else
			{
				targetNode.ImageIndex = 1;
				targetNode.SelectedImageIndex = 1;
			}
		}

		/// <summary>
		/// Values are source paths and keys are target paths, so the first pass colors source nodes
		/// and the second colors target nodes. Paths that do not resolve in the current trees are
		/// skipped.
		/// </summary>
		private void ChangeNodeIcon()
		{
			//it updates the colors for source and target nodes for mapped attributes
			int i;
			int nodeCount = nodeMappings.Count;
			string nodePath;
			TreeNode mappedNode;
			
			//Change colors of the source nodes
			for (i = 0; i <= nodeCount - 1; i++)
			{
				nodePath = nodeMappings[nodeMappings.GetKey(i)];
				mappedNode = GetMappedNode(tvSourceXML, nodePath);
				if ((mappedNode != null)) ChangeSourceNodeIcon(mappedNode);
			}
			//Change colors of the target nodes
			for (i = 0; i <= nodeCount - 1; i++)
			{
				nodePath = nodeMappings.GetKey(i);
				mappedNode = GetMappedNode(tvTargetXML, nodePath);
				if ((mappedNode != null)) ChangeTargetNodeIcon(mappedNode);
			}
		}

		/// <summary>
		/// Severity picks the color: 0 is black, 2 green, 3 maroon, 4 pale violet red, and any
		/// other value, such as 1 or 5, is red. SelectionColor is set before AppendText so that the
		/// new line takes that color.
		/// </summary>
		private void Trace(string msg, int severity = 0)
		{
			if (severity == 0) {
				rtxtTrace.SelectionColor = Color.Black;
			}
			else if (severity == 2) {
				rtxtTrace.SelectionColor = Color.Green;
			}
			else if (severity == 3) {
				rtxtTrace.SelectionColor = Color.Maroon;
			}
			else if (severity == 4) {
				rtxtTrace.SelectionColor = Color.PaleVioletRed;
			} else {
				rtxtTrace.SelectionColor = Color.Red;
			}
			rtxtTrace.AppendText("> " + msg + System.Environment.NewLine);
		}

		/// <summary>
		/// Searches only the direct children of activeNode for an exact, case-sensitive text match
		/// and returns the first one, or null.
		/// </summary>
		private TreeNode CheckMappedNode(TreeNode activeNode, string nodeText)
		{
			foreach (TreeNode chldNode in activeNode.Nodes)
			{
				if (nodeText == chldNode.Text) return chldNode;
			}
			return null;
		}

		private TreeNode CheckMappedNode(TreeView tv, string nodeText)
		{
			foreach (TreeNode chldNode in tv.Nodes)
			{
				if (nodeText == chldNode.Text) return chldNode;
			}
			return null;
		}

		/// <summary>
		/// Tries each root in order and returns the first non-null result of the node-level search,
		/// or null when no root leads to the path.
		/// </summary>
		private TreeNode GetMappedNode(TreeView tv, string nodeFullPath)
		{
			//move recursively to the mapped node
			TreeNode mappedNode = null;
			foreach (TreeNode chldNode in tv.Nodes)
			{
				mappedNode = GetMappedNode(chldNode, nodeFullPath);
				if ((mappedNode != null))
				{
					break;
				}
			}
			return mappedNode;
		}

		/// <summary>
		/// Consumes one backslash-separated segment per call. For "A\B\C" from root A: segment A
		/// equals the root's text, so A is kept and "B\C" is passed on. B is not A's text, so
		/// CheckMappedNode finds child B and "C" is passed on. With no separator left, C is looked
		/// up among B's children. A trailing separator, as in "A\", stops at A.
		/// </summary>
		private TreeNode GetMappedNode(TreeNode activeNode, string nodeFullPath)
		{
			//recursion is used to get the mapped node
			//nod fullpath is seperated and applied check by check on tree nodes
			string nodeText;
			int posSep = nodeFullPath.IndexOf("\\");
			TreeNode mappedNode = null;
			if (!(posSep == -1))
			{
				nodeText = nodeFullPath.Substring(0, posSep);
				nodeFullPath = nodeFullPath.Substring(posSep + 1);
				if ((activeNode.Text == nodeText))
				{
					mappedNode = activeNode;
				}
				else
				{
					// When the segment is not this node's text, it is looked for among the
					// children, so a root whose text differs can still match the first segment one
					// level down.
					mappedNode = CheckMappedNode(activeNode, nodeText);
				}

				if (mappedNode != null && nodeFullPath.Length > 0) mappedNode = GetMappedNode(mappedNode, nodeFullPath);
			}
			else if (nodeFullPath.Trim().Length > 0)
			{
				nodeText = nodeFullPath;
				mappedNode = CheckMappedNode(activeNode, nodeText);
				if ((mappedNode != null))
				{
					return mappedNode;
				}
			}
			return mappedNode;
		}
		
		/// <summary>
		/// Builds the stylesheet as a DOM. The root is xsl:stylesheet version 1.0 with namespace
		/// declarations, followed by an xsl:output for indented UTF-8 XML and one template matching
		/// "/" whose body is a copy of the target document's root element. Each mapping then finds
		/// its target element inside that copy and replaces it with a for-each over the source
		/// path. The target file must exist, since it is loaded again here rather than taken from
		/// the tree.
		/// </summary>
		private string BuildXSL()
		{
			//Build the XSL doc
			XmlDocument xslDoc = new XmlDocument();
			XmlNode parentNodeRef, curNodeRef;
			XmlAttribute curAttRef;
			// The namespace manager lets the mapping XPath below use the xsl prefix and the source
			// and target root prefixes.
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(xslDoc.NameTable);
			nsmgr.AddNamespace(_xslPrefix, _xslNameSpaceURI);
			
			if (!string.IsNullOrEmpty(m_TargetXMLPrefix)) nsmgr.AddNamespace(m_TargetXMLPrefix, m_TargetXMLNameSpaceURI);
			if (!string.IsNullOrEmpty(m_SourceXMLPrefix)) nsmgr.AddNamespace(m_SourceXMLPrefix, m_SourceXMLNameSpaceURI);
			
			//add XSL stylesheet
			curNodeRef = xslDoc.CreateElement(_xslPrefix, "stylesheet", _xslNameSpaceURI);
			curAttRef = xslDoc.CreateAttribute("version");
			curAttRef.InnerText = "1.0";
			curNodeRef.Attributes.Append(curAttRef);
			
			if (!string.IsNullOrEmpty(m_SourceXMLPrefix))
			{
				// Declared as plain xmlns attributes so that the prefix is in scope for the copied
				// target XML and the select expressions.
				curAttRef = xslDoc.CreateAttribute("xmlns:" + m_SourceXMLPrefix);
				curAttRef.InnerText = m_SourceXMLNameSpaceURI;
				curNodeRef.Attributes.Append(curAttRef);
			}
			
			if (!string.IsNullOrEmpty(m_TargetXMLPrefix))
			{
				curAttRef = xslDoc.CreateAttribute("xmlns:" + m_TargetXMLPrefix);
				curAttRef.InnerText = m_TargetXMLNameSpaceURI;
				curNodeRef.Attributes.Append(curAttRef);
			}
			
			// Append to XSLT
			parentNodeRef = xslDoc.AppendChild(curNodeRef);
			
			//add XSL output
			curNodeRef = xslDoc.CreateElement(_xslPrefix, "output", _xslNameSpaceURI);
			curAttRef = xslDoc.CreateAttribute("method");
			curAttRef.InnerText = "xml";
			curNodeRef.Attributes.Append(curAttRef);
			curAttRef = xslDoc.CreateAttribute("encoding");
			curAttRef.InnerText = "UTF-8";
			curNodeRef.Attributes.Append(curAttRef);
			curAttRef = xslDoc.CreateAttribute("indent");
			curAttRef.InnerText = "yes";
			curNodeRef.Attributes.Append(curAttRef);
			
			parentNodeRef.AppendChild(curNodeRef);
			
			//Load the target document to create the xsl output match value of target document root element
			XmlDocument targetDoc = new XmlDocument();
			targetDoc.XmlResolver = null;
			targetDoc.Load(m_TargetXMLFilePath);
			curNodeRef = xslDoc.CreateElement(_xslPrefix, "template", _xslNameSpaceURI);
			curAttRef = xslDoc.CreateAttribute("match");
			curAttRef.InnerText = "/";
			curNodeRef.Attributes.Append(curAttRef);
			// InnerXml parses the target root's markup in the context of the template element, so
			// the target tree becomes literal result elements.
			curNodeRef.InnerXml = targetDoc.DocumentElement.OuterXml;
			parentNodeRef.AppendChild(curNodeRef);
			
			//search for the mapped target nodes and replace them with
			//coresponding value of source node
			int i;
			int nodeCount = nodeMappings.Count;
			string targetFullPath, srcFullPath;
			XmlNode mappedNodeRef;
			for (i = 0; i <= nodeCount - 1; i ++)
			{
				// Tree paths become XPath: the key "Root\Item" gives "//Root/Item", searched from
				// the stylesheet element, and the value "Data\Name" gives the relative select
				// "Data/Name". The segments are tree texts, meaning first-attribute values or
				// Name:attribute strings, not element names.
				targetFullPath = "//" + nodeMappings.GetKey(i).Replace("\\", "/");
				srcFullPath = nodeMappings[nodeMappings.GetKey(i)].Replace("\\", "/");
				// SelectSingleNode takes only the first match, and mappings whose path finds
				// nothing are skipped.
				mappedNodeRef = parentNodeRef.SelectSingleNode(targetFullPath, nsmgr);
				if ((mappedNodeRef != null))
				{
					// The deep clone goes inside the loop, so the original can then be swapped out
					// for the loop element in its parent.
					curNodeRef = (XmlNode) MapAsLoopNode(xslDoc, mappedNodeRef.CloneNode(true), srcFullPath);
					mappedNodeRef.ParentNode.ReplaceChild(curNodeRef, mappedNodeRef);
				}
			}

			return xslDoc.OuterXml;
		}
		
		private object MapAsSingleNode(XmlDocument xslDoc, string mappedValue)
		{
			XmlNode outputNode = xslDoc.CreateElement(_xslPrefix, "value-of", _xslNameSpaceURI);
			XmlAttribute curAttRef = xslDoc.CreateAttribute("select");
			curAttRef.InnerText = mappedValue;
			outputNode.Attributes.Append(curAttRef);
			return outputNode;
		}
		
		/// <summary>
		/// Produces &lt;xsl:for-each select="mappedValue"&gt; containing selectedNode. An
		/// &lt;xsl:value-of select="."/&gt; is appended after the node's existing children, so each
		/// source match emits one copy of the target element carrying the source text.
		/// </summary>
		private object MapAsLoopNode(XmlDocument xslDoc, XmlNode selectedNode, string mappedValue)
		{
			XmlNode parentNodeRef = xslDoc.CreateElement(_xslPrefix, "for-each", _xslNameSpaceURI);
			
			XmlAttribute curAttRef = xslDoc.CreateAttribute("select");
			curAttRef.InnerText = mappedValue;
			parentNodeRef.Attributes.Append(curAttRef);
			
			XmlNode curNodeRef = xslDoc.CreateElement(_xslPrefix, "value-of", _xslNameSpaceURI);
			curAttRef = xslDoc.CreateAttribute("select");
			curAttRef.InnerText = ".";
			curNodeRef.Attributes.Append(curAttRef);
			
			selectedNode.AppendChild(curNodeRef);
			parentNodeRef.AppendChild(selectedNode);
			
			return parentNodeRef;
		}

		/// <summary>
		/// nvc refers to nodeMappings itself, so the SourceXMLFile and TargetXMLFile entries
		/// appended here stay in the live collection after saving, and SaveMappingsAsLisp counts on
		/// them being the last two. FileMode.Create replaces an existing file. Failures are traced
		/// and not rethrown, so callers cannot tell that nothing was saved.
		/// </summary>
		private void SaveMappings(string fileName)
		{
			//Save mappings in a .mapg file
			try
			{
				System.Runtime.Serialization.Formatters.Soap.SoapFormatter sf = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
				NameValueCollection nvc = nodeMappings;
				nvc.Add("SourceXMLFile", m_SourceXMLFilePath);
				nvc.Add("TargetXMLFile", m_TargetXMLFilePath);
				using (Stream stream1 = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite))
				{
					sf.Serialize(stream1, nvc);
					stream1.Flush();
					stream1.Close();
				}
			} catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}
		
		/// <summary>
		/// Deserializes a .mapg file written by SaveMappings, loads the two XML files it names, and
		/// removes those entries so that only mappings are returned. Any failure, including a type
		/// the binder rejects, is traced and the current collection is returned unchanged. The
		/// trees are reloaded before the entries are removed, so a later failure still leaves the
		/// new files shown.
		/// </summary>
		private NameValueCollection LoadMappings (string fileName)
		{
			//on failure the current mappings stay
			NameValueCollection nvc = nodeMappings;
			try
			{
				System.Runtime.Serialization.Formatters.Soap.SoapFormatter sf = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
				// The binder limits the types the SOAP payload may create to those listed in
				// MappingBinder.
				sf.Binder = new MappingBinder();
				NameValueCollection nvc1;
				using (FileStream stream1 = File.Open(fileName, FileMode.Open))
				{
					nvc1 = (NameValueCollection) sf.Deserialize(stream1);
					
					//Load source and target files
					LoadSourceXML(nvc1.Get("SourceXMLFile"));
					LoadTargetXML(nvc1.Get("TargetXMLFile"));
					
					nvc1.Remove("SourceXMLFile");
					nvc1.Remove("TargetXMLFile");
					
					stream1.Close();
					return nvc1;
				}
			}
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}

            return nvc;
        }

		/// <summary>
		/// Resolves each type named in the payload by its full name alone, ignoring the assembly
		/// name, against a fixed list of the collection, its comparer types and string and object
		/// arrays. Any other name throws SerializationException, which ends deserialization.
		/// </summary>
		private class MappingBinder : System.Runtime.Serialization.SerializationBinder
		{
			//a .mapg file holds a NameValueCollection of strings: bind only the types it is saved with
			private static readonly Type[] mappingTypes = { typeof(NameValueCollection), typeof(System.Collections.ArrayList), typeof(string), typeof(string[]), typeof(object[]),
				typeof(System.Collections.CaseInsensitiveHashCodeProvider), typeof(System.Collections.CaseInsensitiveComparer),
				typeof(System.Globalization.CompareInfo), typeof(System.Globalization.TextInfo), typeof(System.Globalization.SortVersion), typeof(Guid) };

			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = mappingTypes.FirstOrDefault(t => t.FullName == typeName);
				if (type == null) throw new System.Runtime.Serialization.SerializationException("Type not allowed in a mapping file: " + typeName);
				return type;
			}
		}

		/// <summary>
		/// Path of the source XML file. It must be set before the form loads, because
		/// XSLMapper_Load reads and rewrites it, and SaveMappingsAsLisp loads it again.
		/// </summary>
		public string SourceXML
		{
			set { sourceXML = value; }
			get { return sourceXML; }
		}


		/// <summary>
		/// Target XML path, read and rewritten in XSLMapper_Load.
		/// </summary>
		public string TargetXML
		{
			set { targetXML = value; }
			get { return targetXML; }
		}
		
		/// <summary>
		/// Path of the .mapg file written on Ok; its ".mapg" is replaced by ".lsp" for the list
		/// file.
		/// </summary>
		public string MappingFileName
		{
			set { saveMappingFile = value; }
			get { return saveMappingFile; }
		}

		#endregion
		

		#region Events

		/// <summary>
		/// Load order: enable drag and drop, normalise both files to UTF-8 on disk, fill the trees,
		/// clear mappings and scroll to the first roots. A missing or unreadable file throws into
		/// the catch and leaves the trees empty.
		/// </summary>
		private void XSLMapper_Load(System.Object sender, System.EventArgs e)
		{
			
			try
			{
				//Initialize new instance variables
				InitValues();

				//Rewrite the XML srcs as UTF-8; a src that is valid UTF-8 already is read as UTF-8, any other as ANSI
				string sourceText, targetText;
				byte[] sourceBytes = File.ReadAllBytes(SourceXML), targetBytes = File.ReadAllBytes(TargetXML);
				// Detection decodes the bytes as UTF-8 and re-encodes them, and only bytes that
				// survive unchanged count as UTF-8. A lone 0xE9 decodes to U+FFFD and re-encodes
				// as the three bytes EF BF BD, so the check fails and the file is read with the
				// system default code page. A UTF-8 byte order mark survives the round trip, so
				// such files count as UTF-8.
				Encoding sourceEncoding = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(sourceBytes)).SequenceEqual(sourceBytes) ? Encoding.UTF8 : Encoding.Default;
				Encoding targetEncoding = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(targetBytes)).SequenceEqual(targetBytes) ? Encoding.UTF8 : Encoding.Default;
				using (FileStream sourceStream = new FileStream(SourceXML, FileMode.Open))
				{
					using (StreamReader reader = new StreamReader(sourceStream, sourceEncoding))
					{
						sourceText = reader.ReadToEnd();
					}
				}
				using (FileStream targetStream = new FileStream(TargetXML, FileMode.Open))
				{
					using (StreamReader reader = new StreamReader(targetStream, targetEncoding))
					{
						targetText = reader.ReadToEnd();
					}
				}
				// Encoding.UTF8 writes a byte order mark, so both files are overwritten as UTF-8
				// with a BOM even if they were already UTF-8 without one.
				File.WriteAllText(SourceXML, sourceText, Encoding.UTF8);
				File.WriteAllText(TargetXML, targetText, Encoding.UTF8);
				
				//Load the XML srcs
				LoadSourceXML(SourceXML);
				LoadTargetXML(TargetXML);
				ClearMappings();
				tvSourceXML.Nodes[0].EnsureVisible();
				tvTargetXML.Nodes[0].EnsureVisible();

            }
			catch (Exception exc)
			{
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// Tab index 1 clears _MappingChanged when there were changes, and index 2 loads the source
		/// document when its path is known. Errors here are also shown in a message box.
		/// </summary>
		private void tbcXSLEditor_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				if ((tbcXSLEditor.SelectedIndex == 1 & _MappingChanged))
				{
					_MappingChanged = false;
				}
				else if ((tbcXSLEditor.SelectedIndex == 2))
				{
					XmlDocument srcdoc = new XmlDocument();
					srcdoc.XmlResolver = null;
					XmlDocument xsldoc = new XmlDocument();
    				if (!string.IsNullOrEmpty(m_SourceXMLFilePath)) {
                                            srcdoc.Load(m_SourceXMLFilePath);
                                            XML2XMLTransformer trans = new XML2XMLTransformer(xsldoc);
                    }
				}

			}
			catch (Exception exc)
			{
				System.Windows.Forms.MessageBox.Show(exc.Message);
				Trace(exc.Message, 5);
				Trace(exc.StackTrace,5);
			}
		}

		/// <summary>
		/// SaveMappings must run first, because it appends the two file-path entries that the .lsp
		/// loop skips. SaveMappingsAsLisp has no catch here, so if it throws, the exception leaves
		/// the handler and Close is not reached.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			//Save to mapping file
			SaveMappings(MappingFileName);
			// save to LISP file here
			SaveMappingsAsLisp();
			Close();
			
		}

		/// <summary>
		/// Writes a .lsp file defining one function whose body appends an (old new) pair per
		/// mapping to a list variable, using the last path segment on each side. It also copies
		/// matching source values into the target through CopyAttribute, which is why the source
		/// XML is loaded. The function and variable names carry a 14-digit suffix built with the
		/// ddMMyyyyHHmmss format.
		/// </summary>
		private void SaveMappingsAsLisp ()
		{
			// loop thru xml mappings and save name value pair for old and new names, ready for load in LSP file
			XmlDocument srcDoc = new XmlDocument();
			srcDoc.XmlResolver = null;
			srcDoc.Load(SourceXML);
			int i;
			int nodeCount = nodeMappings.Count; string sourcePath;
			// The output path replaces every ".mapg" in MappingFileName with ".lsp", and a name
			// without ".mapg" is used unchanged. FileMode.Create truncates an existing file.
			FileStream fs = new FileStream(MappingFileName.Replace(".mapg",".lsp"), FileMode.Create);
			using (StreamWriter fwriter = new StreamWriter(fs, Encoding.UTF8))
			{
				// setup a unique date suffix for variable names here
				String dt = DateTime.Now.ToString("ddMMyyyyHHmmss");
				fwriter.WriteLine("(defun mapping" + dt + "()");
				// first layer: list (list of list)
				// setq map<date>_0 (append map<date>_0 (list (list old new)))
				for (i = 0; i <= nodeCount - 3; i++) {		// the last two entries hold the source and target file paths added when saving
					// The loop runs i from 0 to Count-3, which skips the two file-path entries
					// SaveMappings appended last; e.g. a Count of 5 covers three mappings.
					sourcePath = nodeMappings[nodeMappings.GetKey(i)];
					// Add value pair old, new in list form
					string lispLine = "(setq map" + dt + "_0 (append map" + dt + "_0 (list (list \"" +
						sourcePath.Split('\\').Last() + "\" \"" + nodeMappings.GetKey(i).Split('\\').Last() + "\"))))";
					// A source path "Source:S\TAG1" mapped to the target "Target:T\TAG2" writes a
					// line ending in (list (list "TAG1" "TAG2")). Next, the child of the first
					// Source element whose tagstring equals TAG1 supplies its textstring value;
					// with no such child, nothing is copied.
					fwriter.WriteLine(lispLine.Trim());	// this straightfoward lisp builds a nested list of list
					// now we need to get attribute source value, into target attrib
					var attrib = srcDoc.GetElementsByTagName("Source")[0].ChildNodes.Cast<XmlNode>().Where(n => n.Attributes?["tagstring"]?.Value == sourcePath.Split('\\').Last()).FirstOrDefault();
					// now copy to target drawing attrib, where the mapped source node is an attribute
					if (attrib != null) CopyAttribute(targetHandle, nodeMappings.GetKey(i).Split('\\').Last(), attrib.Attributes["textstring"].Value);
				} // For
				// Closes the defun opened before the loop; the using block then flushes and closes
				// the writer and its stream.
				fwriter.WriteLine(")");
			}

		}

		/// <summary>
		/// Closes without saving mappings or writing the .lsp file.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Forwards the target root handle, the target tag and the source value to
		/// GblVal.CopyAttributePointer.
		/// </summary>
		private void CopyAttribute(string targetHandle, string targettag, string sourcevalue)
		{
			GblVal.CopyAttributePointer(targetHandle, targettag, sourcevalue);
		}

		#endregion
    }
}
