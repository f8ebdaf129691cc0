/*
 * Turns a markup string with inline [img ...] and [list ...] tags into a column of text, image and
 * pick-up widgets under an NGUI table. Analyze splits the string with regexes into Text, Image and
 * Feature entries kept in m_contents_list. Create then clones one template widget per entry in
 * list order, and Reposition lays out the table and refits the collider of each widget that was
 * registered. Clicks on label links and tapped images go through AnalyzeURL to the one callback
 * set by SetClickURLEvent. That field is read at click time, so it may be set before or after
 * Create. ImagePathData is a separate helper that splits a slash-separated path into folder, data
 * name and sprite name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public partial class UIContentsMaker {
	/// <summary>
	/// Receives the first four colon-separated parts produced by AnalyzeURL; any part the link
	/// didn't have arrives as null.
	/// </summary>
	public delegate void callbackOnClickURL( string _url_mode, string _url_param, string _sub_url_mode, string _sub_url_param);

	public class ImagePathData {
		public string dataPath;
		public string dataName;
		public string spriteName;

		/// <summary>
		/// Splits on '/': "a/b/c/d.png" gives dataPath "a/b", dataName "c" and spriteName "d.png";
		/// "b/d" gives only dataName "b" and spriteName "d"; a single segment sets only spriteName;
		/// a null or empty source leaves all three null.
		/// </summary>
		public ImagePathData( string _data_source) {
			if( !string.IsNullOrEmpty( _data_source)) {
				string[] split_data = _data_source.Split( '/');
				if( split_data != null && 0 < split_data.Length) {
					if( 3 <= split_data.Length) {
						dataPath = System.IO.Path.GetDirectoryName( System.IO.Path.GetDirectoryName( _data_source));
						dataName = System.IO.Path.GetFileName( System.IO.Path.GetDirectoryName( _data_source));
						spriteName = System.IO.Path.GetFileName( _data_source);
					} else if( split_data.Length == 2) {
						dataName = split_data[0];
						spriteName = split_data[1];
					} else {
						spriteName = split_data[0];
					}
				}
			}
		}

		public bool canReadDataPath {
			get{ return !string.IsNullOrEmpty( dataPath);}
		}
		public bool canReadDataName {
			get{ return !string.IsNullOrEmpty( dataName);}
		}
		public bool canReadSpriteName {
			get{ return !string.IsNullOrEmpty( spriteName);}
		}
	}

	public partial class ContentsFactory {
		/// <summary>
		/// The id must be all digits inside quotes, as in list="105"; a tag without it yields no
		/// entry.
		/// </summary>
		const string LIST_TAG_ID_PATTERN = @"list=""(?:(?<id>[0-9]+?))""";
		const string TAG_PATTERN = @"(?<value>(?:((\[img[^\]]+\])|(\[list[^\]]+\]))))";
		const string LIST_TAG_PATTERN = @"\[list[^\]]+\]";
		const string IMAGE_TAG_PATTERN = @"\[img[^\]]+\]";
		/// <summary>
		/// Colon, slash and dot are allowed so a full http(s) address can be given here as well as
		/// a relative path.
		/// </summary>
		const string IMAGE_TAG_PATH_PATTERN = @"img=""(?:(?<path>[a-zA-Z0-9_/\.:\-]+?))""";
		/// <summary>
		/// Allows exactly one colon, as in url="mode:12", so AnalyzeURL gets two parts and the
		/// callback's two sub parameters are null for image links.
		/// </summary>
		const string IMAGE_TAG_URL_PATTERN = @"url=""(?:(?<url>[a-zA-Z]+:[a-zA-Z0-9]+?))""";
		/// <summary>
		/// Width and height are comma separated, as in size="120,80".
		/// </summary>
		const string IMAGE_TAG_SIZE_PATTERN = @"size=""(?:(?<size>[0-9]+,[0-9]+?))""";
		const string IMAGE_TAG_ALIGNMENT_PATTERN = @"alignment=""(?:(?<alignment>(left|right|center)))""";
		const string IMAGE_TAG_INVERT_PATTERN = @"invert=""(?:(?<invert>[01]))""";
		/// <summary>
		/// The lazy before group stops at the nearest tag, and the trailing optional newline is
		/// consumed so a line break right after a tag doesn't start the next text entry.
		/// </summary>
		const string SEPARATE_TAG_BEFORE_TEXT_PATTERN = @"(?:(?<before>(.*?)))(?<value>(?:((\[img[^\]]+\])|(\[list[^\]]+\]))))" + @"\n?";
		/// <summary>
		/// Captures only the text after the final tag up to the end; the lookbehind keeps the tag
		/// itself out of the captured text, and one newline right after the tag is skipped as above.
		/// </summary>
		const string SEPARATE_TAG_LAST_TEXT_PATTERN = @"(?<=((?<value>(?:((\[img[^\]]+\])|(\[list[^\]]+\]))))))\n?(?:(?<after>(?:(?!(\[img[^\]]+\])|(\[list[^\]]+\]))[\s\S])*))\z";

		public interface IContents {}
		public class Text : IContents {
			public string text;
		}
		public class Image : IContents {
			public string img_path;
			public string img_url;
			public Vector2 size;
			public UIContentImage.Alignment alignment;
			public bool invert;
		}
		public class Feature : IContents {
			public int id;
		}

		/// <summary>
		/// Looked up by gacha_master_id when a [list] entry is built; when null, no [list] entry
		/// creates anything.
		/// </summary>
		readonly GameClass.GachaInfo.Gacha[] m_gachas;
		UITable m_ui_table;
		UILabel m_original_text;
		UIContentImage m_original_image;
		GachaInfoPickUp m_original_pick_up;
		/// <summary>
		/// Cleared and rebuilt by each Analyze; Create reads it in order.
		/// </summary>
		List<IContents> m_contents_list = new List<IContents>();
		callbackOnClickURL m_callback_onclick_url;
		/// <summary>
		/// Widgets whose colliders Reposition refits after the table layout changes.
		/// </summary>
		List<UIWidget> m_ui_widget_list = new List<UIWidget>();

		public ContentsFactory( UITable _ui_table,
								UILabel _original_text, UIContentImage _original_image, GachaInfoPickUp _original_info_pick_up = null,
								GameClass.GachaInfo.Gacha[] _gachas = null) {
			m_ui_table = _ui_table;
			m_original_text = _original_text;
			m_original_image = _original_image;
			m_original_pick_up = _original_info_pick_up;
			m_gachas = _gachas;
		}

		/// <summary>
		/// Must run before Create, which only reads the list this method fills.
		/// </summary>
		public void Analyze( string _text) {
			m_contents_list.Clear();

			// With no tag at all the whole input becomes one Text entry, even when it is null or
			// empty.
			if( !string.IsNullOrEmpty( _text) && Regex.IsMatch( _text, TAG_PATTERN, RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase)){
				// テキスト・画像・テキストで分離するための分析処理
				MatchCollection tag_separate_match_collection = Regex.Matches( _text, SEPARATE_TAG_BEFORE_TEXT_PATTERN,
																				RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase);
				foreach( Match tag_separate_match in tag_separate_match_collection) {
					// [img][list]より前の文字列
					if( !string.IsNullOrEmpty( tag_separate_match.Groups["before"].Value)) {
						Text text_contents = new Text();
						text_contents.text = tag_separate_match.Groups["before"].Value;
						Debug.Log( text_contents.text);
						m_contents_list.Add( text_contents);
					}

					//  [img]以降
					Match img_path_match = Regex.Match( tag_separate_match.Groups["value"].Value, IMAGE_TAG_PATH_PATTERN);
					// [img]の場合
					if( img_path_match.Groups["path"].Success) {
						Image img_cotents = new Image();
						img_cotents.img_path = img_path_match.Groups["path"].Value;
						Debug.Log( img_cotents.img_path);
						// サイズを分析
						img_cotents.size = ImageSizeAnalyze( tag_separate_match.Groups["value"].Value);
						// アライメントを分析
						img_cotents.alignment = ImageAlignmentAnalyze( tag_separate_match.Groups["value"].Value);
						// 反転フラグを分析
						img_cotents.invert = ImageImvertAnalyze( tag_separate_match.Groups["value"].Value);
						// 画像リンク下のURLを分析
						Match img_url_match = Regex.Match( tag_separate_match.Groups["value"].Value, IMAGE_TAG_URL_PATTERN);
						if( img_url_match.Groups["url"].Success) {
							img_cotents.img_url = img_url_match.Groups["url"].Value;
						}
						m_contents_list.Add( img_cotents);
					// [list]の場合
					} else {
						Match list_id_match = Regex.Match( tag_separate_match.Groups["value"].Value, LIST_TAG_ID_PATTERN);
						if( list_id_match.Groups["id"].Success) {
							Feature feature_contents = new Feature();
							// The digits are checked by the regex, but a run too long for an int
							// makes int.Parse throw out of Analyze.
							feature_contents.id = int.Parse( list_id_match.Groups["id"].Value);
							m_contents_list.Add( feature_contents);
							Debug.Log( feature_contents.id);
						}
					} // [list]
				}
				// [img][list]より後の文字列
				Match last_text_match = Regex.Match( _text, SEPARATE_TAG_LAST_TEXT_PATTERN, RegexOptions.Multiline |
																							RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase);
				if( !string.IsNullOrEmpty( last_text_match.Groups["after"].Value)) {
					Text text_contents = new Text();
					text_contents.text = last_text_match.Groups["after"].Value;
					Debug.Log( text_contents.text);
					m_contents_list.Add( text_contents);
				}
			}
			// タグ分析無しの単体テキスト
			else {
				Text only_text = new Text();
				only_text.text = _text;
				m_contents_list.Add( only_text);
			}
		}


		/// <summary>
		/// size="120,80" gives (120, 80); without a size attribute the result is Vector2.zero.
		/// </summary>
		Vector2 ImageSizeAnalyze( string _tag_pattern_string) {
			Match img_size_match = Regex.Match( _tag_pattern_string, IMAGE_TAG_SIZE_PATTERN);
			if( img_size_match.Groups["size"].Success) {
				string[] split_size = img_size_match.Groups["size"].Value.Split( ',');
				int width = 0;
				int height = 0;
				if( 1 < split_size.Length) {
					int.TryParse( split_size[0], out width);
					int.TryParse( split_size[1], out height);
				}
				return new Vector2( width, height);
			}
			return Vector2.zero;
		}

		/// <summary>
		/// The match uses no options, so only lowercase values are recognized; a missing or
		/// differently cased value falls back to Left, while "right" gives Right.
		/// </summary>
		UIContentImage.Alignment ImageAlignmentAnalyze( string _tag_pattern_string) {
			Match img_alignment_match = Regex.Match( _tag_pattern_string, IMAGE_TAG_ALIGNMENT_PATTERN);
			if( img_alignment_match.Groups["alignment"].Success) {
				string alignment = img_alignment_match.Groups["alignment"].Value;
				if( alignment.Contains( "left")) return UIContentImage.Alignment.Left;
				else if( alignment.Contains( "center")) return UIContentImage.Alignment.Center;
				else return UIContentImage.Alignment.Right;
			}
			return UIContentImage.Alignment.Left;
		}

		/// <summary>
		/// invert="1" gives true; "0" or a missing attribute gives false.
		/// </summary>
		bool ImageImvertAnalyze( string _tag_pattern_string) {
			Match img_invert_match = Regex.Match( _tag_pattern_string, IMAGE_TAG_INVERT_PATTERN);
			if( img_invert_match.Groups["invert"].Success) {
				string used_invert = img_invert_match.Groups["invert"].Value;
				return used_invert.Contains( "1");
			}
			return false;
		}

		public void SetClickURLEvent( callbackOnClickURL _callback_onclick_url) {
			m_callback_onclick_url = _callback_onclick_url;
		}

		public List<IContents> GetContentsList() {
			return m_contents_list;
		}

		/// <summary>
		/// Dispatch is on the exact runtime type, and the list index i becomes the widget's name
		/// prefix.
		/// </summary>
		public void Create() {
			for( int i = 0; i < m_contents_list.Count; i++) {
				IContents contents = m_contents_list[i];
				if( contents.GetType() == typeof( Text)) Create( (Text) contents, i);
				else if( contents.GetType() == typeof( Image)) Create( (Image) contents, i);
				else if( contents.GetType() == typeof( Feature)) Create( (Feature) contents, i);
			}
		}

		/// <summary>
		/// Run after Create so the table lays out the new children before each collider is resized
		/// to its widget.
		/// </summary>
		public void Reposition() {
			m_ui_table.Reposition();
			foreach( UIWidget ui_widget in m_ui_widget_list) {
				ui_widget.ResizeCollider();
			}
		}

		void Create( Text _label, int _num) {
			// Each entry clones the inactive template, so the template itself stays untouched.
			UILabel label = UnityEngine.Object.Instantiate( m_original_text) as UILabel;
			// The zero-padded index, as in 7 giving "007_Label", keeps name order equal to list
			// order for the first thousand entries.
			label.name = _num.ToString( "D3") + "_Label";
			label.transform.SetParent( m_ui_table.transform);
			label.transform.localPosition = Vector3.zero;
			label.transform.localScale = Vector3.one;
			// NGUI color tags wrap the text so it is drawn in that color and the color reverts
			// after it.
			label.text = "[000000]" + _label.text + "[-]";
			label.gameObject.SetActive( true);
			m_ui_widget_list.Add( label);

			UILabelLink link = label.GetComponent<UILabelLink>();
			// An empty url or a missing callback is ignored, and a url that AnalyzeURL rejects
			// throws inside the try and is swallowed, so no callback fires.
			link.SetClickEvent( delegate( string url) {
				if( !string.IsNullOrEmpty( url) && m_callback_onclick_url != null) {
					try {
						string[] split_urls = AnalyzeURL( url);
							m_callback_onclick_url.Invoke( split_urls[0], split_urls[1], split_urls[2], split_urls[3]);
					} catch( System.Exception) {
					}
				}
			});
		}

		void Create( Image _image, int _num) {
			UIContentImage image = UnityEngine.Object.Instantiate( m_original_image) as UIContentImage;
			image.name = _num.ToString( "D3") + "_Image";
			image.transform.SetParent( m_ui_table.transform);
			image.transform.localPosition = Vector3.zero;
			image.transform.localScale = Vector3.one;
			image.gameObject.SetActive( true);
			// The texture is the widget registered for collider refits, not the UIContentImage
			// itself.
			m_ui_widget_list.Add( image.GetComponent<UITexture>());
			// "hogeImage.pngというファイル名付きURLとみなす"
			Match url_match = Regex.Match( _image.img_path, @"https?://");
			if( url_match.Success) {
				image.Init( _image.img_path, _image.size, _image.alignment, _image.invert);
			// "/hoge/hogeなんかのAssetBundleパスとみなす"
			} else {
				image.Init( GlobalObject.Instance.banner_url + _image.img_path, _image.size, _image.alignment, _image.invert);
			}
			UIButton button = image.GetComponent<UIButton>();
			// The click handler is only added when the tag carried a url and the clone has a
			// UIButton.
			if( !string.IsNullOrEmpty( _image.img_url) && button) {
				button.onClick.Add( new EventDelegate( delegate() {
					try {
						if( m_callback_onclick_url != null) {
							string[] split_urls = AnalyzeURL( _image.img_url);
							m_callback_onclick_url.Invoke( split_urls[0], split_urls[1], split_urls[2], split_urls[3]);
						}
					} catch( Exception) {
					}
				}));
			}
		}

		void Create( Feature _feature, int _num) {
			// Nothing is created when there are no gachas or none has this id, so that index is
			// missing from the widget names.
			if( m_gachas == null) return;
			GameClass.GachaInfo.Gacha gacha = Array.Find( m_gachas, delegate( GameClass.GachaInfo.Gacha _gacha) {
				return _gacha.gacha_master_id == _feature.id;
			});
			if( gacha == null) return;

			GachaInfoPickUp pick_up = (GachaInfoPickUp) UnityEngine.Object.Instantiate( m_original_pick_up, m_ui_table.transform);
			pick_up.gameObject.name = _num.ToString( "D3") + "_GachaInfoPickUp";
			pick_up.gameObject.SetActive( true);
			pick_up.SetData( gacha, false);
			// Only the background sprite, when present, is registered for collider refits.
			Transform ui_background = pick_up.transform.FindChild( "BackGround/Background");
			if( ui_background != null) {
				UISprite ui_sheet_background = ui_background.GetComponent<UISprite>();
				if( ui_sheet_background != null) {
					m_ui_widget_list.Add( ui_sheet_background);
				}
			}
		}

		/// <summary> URLをロジック用に分析・整形し返却 </summary>
		/// <param name="_url"> サーバーから取得したURLタグ内容 </param>
		/// <returns> string[] _ret[0] = url_mode, string[] _ret[1] = url_param, string[] _ret[2] = sub_url_mode, string[] _ret[3] = sub_url_param </returns>
		string[] AnalyzeURL( string _url) {
			// " mode:12 " is trimmed and stripped of quotes, then split to ["mode","12"] and
			// padded to ["mode","12",null,null]; input with no colon throws, and input with more
			// than four parts keeps all of them.
			List<string> ret = new List<string>();
			if( string.IsNullOrEmpty( _url)) throw new System.Exception( "リンクパラメータがNullまたは空文字");

			string trimed_url = _url.Trim().Replace( "\"", string.Empty);
			ret.AddRange( trimed_url.Split( new char[]{ ':'}));

			int ret_count = ret.Count;
			if( ret_count <= 1) {
				throw new System.Exception( "リンクパラメータが不正「url=" + _url + "」");
			}
			// Pads to four parts so callers can always index 0 to 3.
			for( int i = ret_count; i < 4; i++) {
				ret.Add( null);
			}

			return ret.ToArray();
		}
	} // class ContentsFactory
} // class UIContentsMaker
