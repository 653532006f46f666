/*
 * Registers client scripts, script resources and stylesheets for ASP.NET controls, and chooses at
 * run time between the AJAX ScriptManager and the page's ClientScript. The ScriptManager type is
 * found by name through reflection over the loaded assemblies, so the code runs whether or not the
 * AJAX extensions are loaded. When a ScriptManager helper reports false, the public methods fall
 * back to ClientScript. CSS is added as child controls of the page header or of a host control.
 * Each added control carries its key, so later calls detect duplicates by scanning those
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web;

namespace Jaldevex.ParentSelectorCommon.Common
{
	public class WebResourceManager
	{
		/// <summary>
		/// 常用的脚本资源(位掩码)
		/// </summary>
		public enum EResourceScript
		{
			Debug = 1 << 30, //0x40000000
			/// <summary>
			/// Each member is a separate bit, so callers combine them with |, and
			/// RegisterCommonScriptResource tests JQuery, MoveManager and Util one at a time.
			/// </summary>
			JQuery = 1 << 0,
			MoveManager = 1 << 1,
			Util = 1 << 2,
		}

		public WebResourceManager()
		{
		}

		/// <summary>
		/// 将一个脚本资源注册到页面中
		/// * 支持"Atlas AJAX扩展程序"和传统两个运作方式的情况
		/// </summary>
		public static void RegisterScriptResource(Control ctrl, Type type, string resourceName)
		{
			// The ScriptManager path is tried first, and ClientScript is used only when that path
			// reports false.
			if (!RegisterResourceInAtlasScriptManager(ctrl, resourceName, type))
			{
				ctrl.Page.ClientScript.RegisterClientScriptResource(type, resourceName);
			}
		}

		/// <summary>
		/// 在页面的指定位置输出html脚本
		/// * 支持"Atlas AJAX扩展程序"和传统两个运作方式的情况
		/// </summary>
		public static void RegisterStartupScript(Control ctrl, Type type, string key, string code)
		{
			if (!RegisterStartupScriptInAtlasScriptManager(ctrl, key, code, type))
			{
				// Passing true asks ClientScript to wrap the code in script tags, so code must be
				// bare JavaScript without tags of its own.
				ctrl.Page.ClientScript.RegisterStartupScript(type, key, code, true);
			}
		}

		/// <summary>
		/// 获得"Atlas ScriptManager"类型
		/// </summary>
		private static Type GetAtlasScriptManagerType()
		{
			return GetTypeByTypeName("System.Web.UI.ScriptManager");
		}
		/// <summary>
		/// Searches the assemblies already loaded in the current AppDomain, in the order returned,
		/// and gives the first type with that full name, or null when none has it; an assembly not
		/// yet loaded is never found.
		/// </summary>
		private static Type GetTypeByTypeName(string sTypeName)
		{
			Type type = null;
			Assembly[] allAssembly = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly asb in allAssembly)
			{
				type = asb.GetType(sTypeName);
				if (type != null) return type;
			}
			return type;
		}

		/// <summary>
		/// 判断是否是异步ajax发到服务器的请求（这里只考虑了"ScriptManager类型"）
		/// * 当在指定的页面上没有 ScriptManager 时为 false
		/// </summary>
		/// <param name="page">页面</param>
		public static bool IsAjaxAsyncPostBack(Page page)
		{
			bool isInAsyncPostBack = false;
			// Only a postback can be an async postback, so a first request returns false without
			// any reflection.
			if (page != null && page.IsPostBack)
			{
				Type scriptManagerType = GetAtlasScriptManagerType();
				if (scriptManagerType == null)
				{
					return isInAsyncPostBack;
				}

				Type[] types = { typeof(Page) };
				// ScriptManager.GetCurrent(Page) is looked up by its signature and invoked as a
				// static method; a null result means the page has no ScriptManager and leaves the
				// answer false.
				MethodInfo methodInfo = scriptManagerType.GetMethod("GetCurrent", types);
				object[] values = { page };
				try
				{
					object obj = methodInfo.Invoke(null, values);
					if (obj != null)
					{
						object objVal = scriptManagerType.GetProperty("IsInAsyncPostBack").GetValue(obj, null);
						// The property value comes back boxed, so its type is checked before
						// unboxing; any exception thrown inside the try also leaves the result
						// false.
						isInAsyncPostBack = (objVal != null && objVal is bool && (bool)objVal);
					}
				}
				catch (Exception) { }
			}
			return isInAsyncPostBack;
		}
		/// <summary>
		/// 通过 ScriptManager.RegisterStartupScript 输出指定的html脚本
		/// </summary>
		/// <param name="ctrlHost">宿主</param>
		/// <param name="sKey">Key</param>
		/// <param name="sHTML">脚本</param>
		/// <param name="type">调用 RegisterStartupScript 的类型</param>
		private static bool RegisterStartupScriptInAtlasScriptManager(Control ctrlHost, string sKey, string sHTML, Type type)
		{
			bool isRegistered = false;

			Type scriptManagerType = GetAtlasScriptManagerType();
			// During a partial-page update only scripts registered through ScriptManager reach the
			// browser, so ScriptManager is used only then, and every other request falls back to
			// ClientScript.
			if (scriptManagerType != null && IsAjaxAsyncPostBack(ctrlHost.Page))
			{
				Type[] types = { typeof(Control), typeof(Type), typeof(string), typeof(string), typeof(bool) };
				MethodInfo methodInfo = scriptManagerType.GetMethod("RegisterStartupScript", types);
				if (methodInfo == null)
				{
					return isRegistered;
				}

				// The final true is the addScriptTags argument, matching the ClientScript
				// fallback.
				object[] values = { ctrlHost, type, sKey, sHTML, true };
				try
				{
					methodInfo.Invoke(null, values);
					isRegistered = true;
				}
				catch (Exception) { }
			}
			return isRegistered;
		}
		/// <summary>
		/// 通过 ScriptManager.RegisterClientScriptResource 注册客户端的资源
		/// </summary>
		/// <param name="ctrlHost">宿主</param>
		/// <param name="sResourcePath">资源路径</param>
		/// <param name="type">调用 RegisterClientScriptResource 的类型</param>
		private static bool RegisterResourceInAtlasScriptManager(Control ctrlHost, string sResourcePath, Type type)
		{
			// A marker block keyed by the resource name is registered after a successful
			// ScriptManager call. Finding that marker returns true, so a repeat request for the
			// same resource is neither registered again nor sent to ClientScript.
			bool isRegistered = ctrlHost.Page.IsClientScriptBlockRegistered(sResourcePath);
			if (!isRegistered)
			{
				Type scriptManagerType = GetAtlasScriptManagerType();
				if (scriptManagerType == null)
				{
					return isRegistered;
				}

				Type[] types = { typeof(System.Web.UI.Control), typeof(Type), typeof(string) };
				MethodInfo methodInfo = scriptManagerType.GetMethod("RegisterClientScriptResource", types);
				if (methodInfo == null)
				{
					return isRegistered;
				}

				object[] values = { ctrlHost, type, sResourcePath };

				try
				{
					methodInfo.Invoke(null, values);
					// The empty block only serves as the marker checked above and adds no script
					// text.
					ctrlHost.Page.RegisterClientScriptBlock(sResourcePath, "");
					isRegistered = true;
				}
				catch (Exception) { }
			}
			return isRegistered;
		}

		/// <summary>
		/// 注册 jQuery 脚本
		/// </summary>
		public static void RegisterJQueryScriptResource(Control ctrl)
		{
			RegisterScriptResource(ctrl, typeof(WebResourceManager), "Jaldevex.Common.Common.jquery-1.3.2.min.js");
		}

		/// <summary>
		/// 注册常常用到的<see cref="EResourceScript"/> 
		/// </summary>
		public static void RegisterCommonScriptResource(Control ctrl, WebResourceManager.EResourceScript eResourceBitMask)
		{
			// Example: JQuery | Util is 1 | 4 = 5, so bits 0 and 2 are set; the jQuery and util
			// resources are registered, in that order, and abmovemgr.js is not.
			if ((int)(EResourceScript.JQuery & eResourceBitMask) != 0)
			{
				RegisterJQueryScriptResource(ctrl);
			}
			if ((int)(EResourceScript.MoveManager & eResourceBitMask) != 0)
			{
				RegisterScriptResource(ctrl, typeof(WebResourceManager), "Jaldevex.Common.Common.abmovemgr.js");
			}
			if ((int)(EResourceScript.Util & eResourceBitMask) != 0)
			{
				RegisterScriptResource(ctrl, typeof(WebResourceManager), "Jaldevex.Common.Common.util.js");
			}
		}

		#region CSS
		#region 内存控件定义
		/// <summary>
		/// 根据键判断资源是否已被注册
		/// </summary>
		private interface IResourceRegisterer
		{
			/// <summary>
			/// Lets the duplicate check treat both kinds of CSS container the same way while
			/// scanning a control collection.
			/// </summary>
			bool IsRegistered(string key);
		}

		/// <summary>
		/// 一个带唯一键的控件
		/// </summary>
		private class ControlWithUniqueKey : Control, IResourceRegisterer
		{
			private string _uniqueKey = "";

			public ControlWithUniqueKey(string sKey)
			{
				_uniqueKey = sKey;
			}

			#region IResourceRegisterer Members

			public bool IsRegistered(string key)
			{
				// The key match is exact and case-sensitive, and a null or empty key never
				// matches.
				return !string.IsNullOrEmpty(key) && key.Equals(_uniqueKey);
			}
			#endregion

			/// <summary>
			/// Only the children are rendered, so the wrapper adds no tag of its own and the link
			/// appears directly in its container.
			/// </summary>
			protected override void Render(HtmlTextWriter writer)
			{
				RenderChildren(writer);
			}
		}
		/// <summary>
		/// 一个包含作用于CSS样式的联合控件
		/// </summary>
		private class UnionCSSStyleControl : HtmlCSSStyle, IResourceRegisterer
		{
			/// <summary>
			/// Keys of every string appended so far; the list stays null until the first
			/// registration.
			/// </summary>
			private List<string> _uniqueKeys = null;

			#region IResourceRegisterer Members

			public bool IsRegistered(string key)
			{
				if (_uniqueKeys != null && !string.IsNullOrEmpty(key))
				{
					for (int i = 0; i < _uniqueKeys.Count; i++)
					{
						// Keys match ignoring case here, unlike the exact match in
						// ControlWithUniqueKey.
						if (key.Equals(_uniqueKeys[i], StringComparison.InvariantCultureIgnoreCase))
						{
							return true;
						}
					}
				}
				return false;
			}
			#endregion

			public void RegisterCSSString(string css, string key)
			{
				if (!IsRegistered(key))
				{
					// All strings share one style element: each new string is appended to the
					// existing text, and a key already present leaves the text unchanged. A null
					// or empty key never counts as registered, so such a string is appended on
					// every call.
					InnerText += css;
					if (_uniqueKeys == null)
					{
						_uniqueKeys = new List<string>();
					}
					_uniqueKeys.Add(key);
				}
			}
		}
		#endregion
		/// <summary>
		/// 对 CSS 进行注册管理的类
		/// </summary>
		private static class CSSRegisterManager
		{
			public static bool IsRegistered(Control host, string key)
			{
				// Checks the page header first and then the host's own children.
				return IsRegistered(host, key, false) || IsRegistered(host, key, true);
			}

			public static bool IsRegistered(Control host, string key, bool duringRendering)
			{
				// Only direct children are scanned, not nested controls; false selects the page
				// header and true selects the host control.
				ControlCollection collection = duringRendering ? host.Controls : host.Page.Header.Controls;
				IResourceRegisterer irr;
				foreach (Control ctrl in collection)
				{
					irr = ctrl as IResourceRegisterer;
					if (irr != null && irr.IsRegistered(key))
					{
						return true;
					}
				}
				return false;
			}

			private static void Register(Control host, string key, Control ctrlCSS, bool duringRendering)
			{
				// The CSS control is wrapped so its key travels with it in the collection, and the
				// wrapper is what IsRegistered finds later.
				ControlWithUniqueKey ctrlConstCSS = new ControlWithUniqueKey(key);
				ctrlConstCSS.Controls.Add(ctrlCSS);
				if (duringRendering)
				{
					host.Controls.Add(ctrlConstCSS);
				}
				else
				{
					host.Page.Header.Controls.Add(ctrlConstCSS);
				}

			}

			/// <summary>
			/// 注册 CSS
			/// </summary>
			public static void RegisterCSS(Control host, string key, string url, bool duringRendering)
			{
				HtmlCSSLink ctrlConstCSS = new HtmlCSSLink();
				ctrlConstCSS.Href = url;
				Register(host, key, ctrlConstCSS, duringRendering);
			}

			/// <summary>
			/// 将 CSS 以字符串的形式进行注册
			/// </summary>
			public static void RegisterCSSString(Control host, string key, string css, bool duringRendering)
			{
				Control ctrl = duringRendering ? host : host.Page.Header;
				UnionCSSStyleControl unionCSSStyleCtrl = null;
				//查找是否已经存在合并CSS控件
				for (int i = 0; i < ctrl.Controls.Count; i++)
				{
					Control tempCtrl = ctrl.Controls[i];
					// If more than one merged style control is present, the loop keeps the last
					// one.
					if (tempCtrl is UnionCSSStyleControl)
					{
						unionCSSStyleCtrl = (UnionCSSStyleControl)tempCtrl;
					}
				}
				// The first string registered in a container creates the merged style control
				// there, and later strings reuse it.
				if (unionCSSStyleCtrl == null)
				{
					unionCSSStyleCtrl = new UnionCSSStyleControl();
					ctrl.Controls.Add(unionCSSStyleCtrl);
				}
				unionCSSStyleCtrl.RegisterCSSString(css, key);
			}
		}


		/// <summary>
		/// 判断是否已经包含了一个CSS
		/// </summary>
		public static bool IsRegistered(Control host, string key)
		{
			return CSSRegisterManager.IsRegistered(host, key);
		}

		/// <summary>
		/// 向 HEADER 中动态加入 CSS 引用
		/// </summary>
		/// <param name="url">URL 路径</param>
		public static void RegisterCSS(Control ctrl, string url)
		{
			//使用URL作为唯一键
			if (!CSSRegisterManager.IsRegistered(ctrl, url))
			{
				// Both locations are checked, but the link always goes into the header, with the
				// URL serving as the key.
				CSSRegisterManager.RegisterCSS(ctrl, url, url, false);
			}
		}
		/// <summary>
		/// 动态加入 CSS 引用（duringRendering 时加入到控件中，否则加入到 HEADER 中）
		/// </summary>
		/// <param name="url">URL 路径</param>
		public static void RegisterCSS(Control ctrl, string url, bool duringRendering)
		{
			//使用URL作为唯一键
			if (!CSSRegisterManager.IsRegistered(ctrl, url, duringRendering))
			{
				CSSRegisterManager.RegisterCSS(ctrl, url, url, duringRendering);
			}
		}
		/// <summary>
		/// 在 Header 上加入一个以资源形式保存的CSS
		/// </summary>
		public static void RegisterCSSResource(Control ctrl, Type type, string resourceName)
		{
			if (!CSSRegisterManager.IsRegistered(ctrl, resourceName))
			{
				// The resource name, not the generated URL, is the key, so the check above and
				// later calls match on the name.
				string resourceUrl = ctrl.Page.ClientScript.GetWebResourceUrl(type, resourceName);
				CSSRegisterManager.RegisterCSS(ctrl, resourceName, resourceUrl, false);
			}
		}
		/// <summary>
		/// 加入一个以资源形式保存的CSS
		/// </summary>
		public static void RegisterCSSResource(Control ctrl, Type type, string resourceName, bool duringRendering)
		{
			if (!CSSRegisterManager.IsRegistered(ctrl, resourceName, duringRendering))
			{
				string resourceUrl = ctrl.Page.ClientScript.GetWebResourceUrl(type, resourceName);
				CSSRegisterManager.RegisterCSS(ctrl, resourceName, resourceUrl, duringRendering);
			}
		}

		public static void RegisterCSSString(Control ctrl, string css)
		{
			// The CSS text serves as its own key, so identical strings are added once, while any
			// change to the text adds it again.
			RegisterCSSString(ctrl, css, css, false);
		}
		public static void RegisterCSSString(Control ctrl, string key, string css, bool duringRendering)
		{
			// Only the chosen location is checked here, so the same key can still be registered
			// once in the header and once in the host.
			if (!CSSRegisterManager.IsRegistered(ctrl, key, duringRendering))
			{
				CSSRegisterManager.RegisterCSSString(ctrl, key, css, duringRendering);
			}
		}
		#endregion

		#region JavaScript
		/// <summary>
		/// 为一个控件注册一段构造javascript
		/// </summary>
		public static void RegisterControlConstructionCode(Control ctrl, Type type, string code)
		{
			// The key is the control's ClientID plus "_construction", giving one startup script
			// per control and type; ClientScript ignores a second registration under the same type
			// and key.
			RegisterStartupScript(ctrl, type, ctrl.ClientID + "_construction", code);
		}
		#endregion
	}

	/// <summary>
	/// type 为 text/css 的 style 标签
	/// </summary>
	public class HtmlCSSStyle : HtmlGenericControl
	{
		public HtmlCSSStyle() : base("style")
		{
			// Renders as a style element of type text/css whose InnerText holds the CSS.
			SetAttribute("type", "text/css");
		}
	}

	/// <summary>
	/// 引用 CSS 文件的 link 标签
	/// </summary>
	public class HtmlCSSLink : HtmlLink
	{
		public HtmlCSSLink()
		{
			// Href is left to the caller, as RegisterCSS sets it to the URL or the resource URL.
			Attributes["rel"] = "stylesheet";
			Attributes["type"] = "text/css";
		}
	}
}
