/*
 * Builds a report as a tree of typed nodes and renders it to HTML by a recursive walk. The Add
 * methods attach a new child to the node they are called on and return that child, so callers
 * build downward: a table, then its rows, then cells, then text. EscreverHtml picks the tag from
 * the node type and recurses through EscreverFilhos. ToHtml emits just the tree, while
 * ToHtmlDocument wraps it in a page whose embedded CSS class names must match the style flag names
 * that ClasseCss writes. Text is HTML-escaped unless its type is raw.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GWCommonNET
{
	/// <summary>
	/// Nó da árvore de um relatório, que se escreve como HTML. Os estilos (HReportStyles) passam a
	/// classes CSS com o nome de cada flag.
	/// </summary>
	public class HReportElement
	{
		private HReportBlockTypes _tipo;
		private string _texto;
		private HReportStyles _estilo;
		private HReportTextTypes _tipoTexto;
		private HReportTableCellTypes _tipoCelula;
		private HReportTableRowVAlign _alinhamento;
		/// <summary>
		/// Children are rendered in insertion order; the list is exposed directly, so callers can
		/// also add, remove or reorder nodes.
		/// </summary>
		private List<HReportElement> _filhos;

		public HReportElement()
			: this(HReportBlockTypes.Block)
		{
		}

		public HReportElement(HReportBlockTypes tipo)
		{
			_tipo = tipo;
			_texto = "";
			_filhos = new List<HReportElement>();
		}

		public HReportBlockTypes Tipo
		{
			get { return _tipo; }
		}

		public List<HReportElement> Filhos
		{
			get { return _filhos; }
		}

		public HReportElement AddChild(HReportElement elemento)
		{
			_filhos.Add(elemento);
			return elemento;
		}

		public HReportElement AddChild(HReportBlockTypes tipo)
		{
			return this.AddChild(new HReportElement(tipo));
		}

		public HReportElement AddText(string texto, HReportTextTypes tipoTexto, HReportStyles estilo)
		{
			HReportElement elemento = this.AddChild(HReportBlockTypes.Text);
			elemento._texto = texto;
			elemento._tipoTexto = tipoTexto;
			elemento._estilo = estilo;
			return elemento;
		}

		public HReportElement AddRow(HReportTableRowVAlign alinhamento, HReportStyles estilo)
		{
			HReportElement elemento = this.AddChild(HReportBlockTypes.Row);
			elemento._alinhamento = alinhamento;
			elemento._estilo = estilo;
			return elemento;
		}

		public HReportElement AddCell(string texto, HReportTableCellTypes tipoCelula, HReportStyles estilo)
		{
			HReportElement elemento = this.AddChild(HReportBlockTypes.Cell);
			elemento._tipoCelula = tipoCelula;
			elemento._estilo = estilo;
			// An empty text gives a cell with no child, which renders as an empty cell; a null
			// text throws here, because Length is read without a check.
			if (texto.Length > 0)
			{
				elemento.AddText(texto, HReportTextTypes.span, HReportStyles.none);
			}
			return elemento;
		}

		/// <summary>
		/// Documento HTML completo com o título e este elemento.
		/// </summary>
		public string ToHtmlDocument(string titulo)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("<!DOCTYPE html>");
			sb.AppendLine("<html><head><meta charset=\"utf-8\" />");
			sb.AppendFormat("<title>{0}</title>{1}", Codificar(titulo), Environment.NewLine);
			sb.AppendLine("<style>");
			// These class names must match the enum member names that ClasseCss emits; a flag
			// whose name has no rule here still appears in the markup but has no visible effect.
			sb.AppendLine("body{font-family:Segoe UI,Arial,sans-serif;font-size:10pt} table{border-collapse:collapse;width:100%} th,td{border:1px solid #ccc;padding:2px 4px;text-align:left}");
			sb.AppendLine(".text_b{font-weight:bold} .text_i{font-style:italic} .text_highlight{color:#a60} .text_error{color:#c00} .text_small{font-size:90%} .text_smaller{font-size:80%} .text_large{font-size:120%} .text_larger{font-size:140%}");
			sb.AppendLine(".block_highlight{background:#ffd} .cell_right{text-align:right} .cell_center{text-align:center} .cell_nowrap{white-space:nowrap} .cell_money{text-align:right} .row1{background:#fff} .row2{background:#f4f4f4} .rowz{background:#eef} .cell_label{font-weight:normal} .cell_multi_value ul{margin:0;padding-left:1em} .taskblock{margin-left:1.5em}");
			sb.AppendLine("</style></head><body>");
			sb.AppendFormat("<h1>{0}</h1>{1}", Codificar(titulo), Environment.NewLine);
			this.EscreverHtml(sb);
			sb.AppendLine("</body></html>");
			return sb.ToString();
		}

		public string ToHtml()
		{
			StringBuilder sb = new StringBuilder();
			this.EscreverHtml(sb);
			return sb.ToString();
		}

		private void EscreverHtml(StringBuilder sb)
		{
			string classe = ClasseCss(_estilo);
			switch (_tipo)
			{
				case HReportBlockTypes.Block:
					sb.AppendFormat("<div{0}>", classe);
					this.EscreverFilhos(sb);
					sb.AppendLine("</div>");
					break;
				case HReportBlockTypes.Taskblock:
					// Taskblock ignores its own style and always uses the taskblock class, which
					// indents its children through the margin rule above.
					sb.Append("<div class=\"taskblock\">");
					this.EscreverFilhos(sb);
					sb.AppendLine("</div>");
					break;
				case HReportBlockTypes.Table:
					sb.AppendFormat("<table{0}>", classe);
					this.EscreverFilhos(sb);
					sb.AppendLine("</table>");
					break;
				case HReportBlockTypes.Row:
					// predef leaves the attribute out; any other value is written by its enum
					// member name as the valign attribute.
					sb.AppendFormat("<tr{0}{1}>", classe, _alinhamento == HReportTableRowVAlign.predef ? "" : string.Format(" valign=\"{0}\"", _alinhamento));
					this.EscreverFilhos(sb);
					sb.AppendLine("</tr>");
					break;
				case HReportBlockTypes.Cell:
					// The enum member name of _tipoCelula is used directly as the tag name, and
					// the same name closes the cell.
					sb.AppendFormat("<{0}{1}>", _tipoCelula, classe);
					// If any direct child has text type li, the whole cell content is wrapped in a
					// single ul, including children that are not li items.
					bool lista = _filhos.Exists(f => f._tipoTexto == HReportTextTypes.li);
					sb.Append(lista ? "<ul>" : "");
					this.EscreverFilhos(sb);
					sb.Append(lista ? "</ul>" : "");
					sb.AppendFormat("</{0}>", _tipoCelula);
					break;
				case HReportBlockTypes.Text:
					// Non-raw text is escaped and newlines become line breaks, so "a<b\nc" becomes
					// a&lt;b<br />c; raw text is inserted unchanged and must already be valid
					// HTML.
					string texto = _tipoTexto == HReportTextTypes.raw ? _texto : Codificar(_texto).Replace("\n", "<br />");
					// Only span and li get a wrapping tag that carries the style classes; other
					// text types are written bare, so their style is dropped.
					if (_tipoTexto == HReportTextTypes.span || _tipoTexto == HReportTextTypes.li)
					{
						sb.AppendFormat("<{0}{1}>{2}</{0}>", _tipoTexto, classe, texto);
					}
					else
					{
						sb.Append(texto);
					}
					break;
			}
		}

		private void EscreverFilhos(StringBuilder sb)
		{
			foreach (HReportElement filho in _filhos)
			{
				filho.EscreverHtml(sb);
			}
		}

		/// <summary>
		/// Escapa só os caracteres especiais do HTML; o resto vai tal qual (o documento é UTF-8).
		/// </summary>
		private static string Codificar(string texto)
		{
			// The ampersand is replaced first; if it were replaced later, the &lt;, &gt; and
			// &quot; produced by the other replacements would become &amp;lt; and so on.
			return texto.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		private static string ClasseCss(HReportStyles estilo)
		{
			// none gives no attribute at all rather than an empty class attribute.
			if (estilo == HReportStyles.none)
			{
				return "";
			}
			List<string> classes = new List<string>();
			// Each defined flag whose bits are all present in estilo adds its name, so a value
			// combining two flags named text_b and text_i gives class="text_b text_i".
			foreach (HReportStyles flag in Enum.GetValues(typeof(HReportStyles)))
			{
				if (flag != HReportStyles.none && (estilo & flag) == flag)
				{
					classes.Add(flag.ToString());
				}
			}
			return string.Format(" class=\"{0}\"", string.Join(" ", classes.ToArray()));
		}
	}
}
