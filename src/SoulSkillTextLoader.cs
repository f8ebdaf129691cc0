/*
 * Builds a soul skill's description sentence from text fragments in the s_soul_skill_text table.
 * GetDescription loads the table into a static field, looks up the record text for the skill's
 * condition, two targets and three target parameters by type string and id, and hands them to a
 * TextMaker. TextMaker.Export sorts the three parameters into general, all-damage-received and
 * per-species damage-received groups using the static lists at the end of the class. It then joins
 * each group's phrases with connector words fetched from StaticTextLoader. A missing table, a null
 * skill or an absent first target or first parameter record yields string.Empty.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class SoulSkillTextLoader
{
	// テキストデータのアセットバンドルパス
	private const string ASSET_BUNDLE_DEFAULT_DATA_PATH = "ABGameData/text_datas";

	// targetのtype値
	private const string TYPE_CONDITIONS = "Conditions";
	/// <summary>
	/// These type strings pick the record category that each lookup in GetDescription searches;
	/// within a category the id is the int value of the matching enum.
	/// </summary>
	private const string TYPE_TARGET = "Target";
	private const string TYPE_TARGET_PARAM = "TargetParam";

	// テキストデータで使用する定型文
	private const string COMMON_TEXT_TO = "TO";
	/// <summary>
	/// Each key is passed to StaticTextLoader.GetCommonTextByKey where it is used, so the wording
	/// comes from that table; this class fixes only the order in which pieces are joined.
	/// </summary>
	private const string COMMON_TEXT_NO = "NO";
	private const string COMMON_TEXT_WO = "WO";
	private const string COMMON_TEXT_MATA = "MATA";
	private const string COMMON_TEXT_PERCENT = "PERCENT";
	private const string COMMON_TEXT_GENSYO = "GENSYO";
	private const string COMMON_TEXT_BAI = "BAI";
	private const string COMMON_TEXT_SARANI = "SARANI";
	private const string COMMON_TEXT_DMG_RECEIVED = "DMG_RECEIVED";
	private const string COMMON_TEXT_NISURU = "NISURU";
	private const string COMMON_TEXT_MIKATA = "MIKATA";
	private const string COMMON_TEXT_GA = "GA";

	// 説明文を作成するためのデータ集
	private class TextMaker
	{
		/// <summary>
		/// Filled by GetDescription before Export runs; skill_info is dereferenced without a null
		/// check, and each text field stays null when no record was found, which string
		/// concatenation treats as empty.
		/// </summary>
		public GameClass.SoulSkillInfo skill_info;
		public string condition_text;
		public string target_text1;
		public string target_text2;
		public string target_param_text1;
		public string target_param_text2;
		public string target_param_text3;

		// 説明文を作成し、返す
		public string Export()
		{
			string description_text = string.Empty;

			// 条件の文章を入れる
			description_text += this.condition_text;

			// 対象のテキスト。プレイヤー又はエネミーの入れ替わりが無ければスキップ。
			if ((SoulSkillManager.eSoulSkillTarget.NONE) != skill_info.target1)
			{
				// target_text2 is joined with TO only when a Target record for target2 was found;
				// the whole target phrase is skipped when target1 is NONE, though IsValid still
				// requires target_text1.
				description_text += this.target_text1;
				if (null != this.target_text2)
				{
					description_text += StaticTextLoader.GetCommonTextByKey(COMMON_TEXT_TO);
					description_text += this.target_text2;
				}
				description_text += StaticTextLoader.GetCommonTextByKey(COMMON_TEXT_NO);
			}


			// １群目の対象パラメータをまとめたもの。『ＨＰ量、ＨＰ回復量、与えたダメージ』の集まり。
			string general_param_texts = string.Empty;
			// Each parameter falls into at most one group; a parameter outside every list gets
			// NONE and contributes no text.
			eGroup target_param1_group = GetMatchGroup(skill_info.target_param1);
			eGroup target_param2_group = GetMatchGroup(skill_info.target_param2);
			eGroup target_param3_group = GetMatchGroup(skill_info.target_param3);
			// Only the first general parameter written omits the leading separator.
			if(eGroup.GENERAL == target_param1_group)	general_param_texts += GetTextForGroup1(this.target_param_text1, this.skill_info.target_param_rate1, true);
			// Example: param1 HP_VALUE at 1.5 and param2 DAMAGE_GIVEN at 2 give text1 WO 1.5 BAI,
			// then 、 text2 WO 2 BAI; the rate is printed as the raw multiplier via float.ToString,
			// so its format follows the current culture.
			if(eGroup.GENERAL == target_param2_group)	general_param_texts += GetTextForGroup1(this.target_param_text2, this.skill_info.target_param_rate2, string.IsNullOrEmpty( general_param_texts ));
			if(eGroup.GENERAL == target_param3_group)	general_param_texts += GetTextForGroup1(this.target_param_text3, this.skill_info.target_param_rate3, string.IsNullOrEmpty( general_param_texts ));

			// １群目の文言があったら、NISURUをつける。
			if(false == string.IsNullOrEmpty( general_param_texts ))
			{
				general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_NISURU );
			}

			// １群目がなかったら、MIKATA（みかた）とGAをつける
			string mikata_param_texts = string.Empty;
			string allDmgReceived_param_texts = string.Empty;
			// Whenever no parameter is in the general group, these two connectors take the place
			// of the general phrase ahead of the damage-received phrases.
			if( string.IsNullOrEmpty( general_param_texts ) )
			{
				mikata_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_MIKATA );
				mikata_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_GA );
			}

			// ２群目の対象パラメータをまとめたもの。『被ダメ量』の集まり。
			// １群目がある場合はMATAが必要
			if( eGroup.ALL_DMG_RECEIVED == target_param1_group )
			{
				// MATA goes before an all-damage-received phrase only when general text exists;
				// the rate becomes a percentage, so 0.25 prints as 25 followed by PERCENT and
				// GENSYO.
				if( false == string.IsNullOrEmpty( general_param_texts ) ) allDmgReceived_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_MATA );
				allDmgReceived_param_texts += this.target_param_text1;
				allDmgReceived_param_texts += GetTemplateTextForAllDamageReceived( this.skill_info.target_param_rate1 );
			}

			if(eGroup.ALL_DMG_RECEIVED == target_param2_group)
			{
				if( false == string.IsNullOrEmpty( general_param_texts ) ) allDmgReceived_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_MATA );
				allDmgReceived_param_texts += this.target_param_text2;
				allDmgReceived_param_texts += GetTemplateTextForAllDamageReceived( this.skill_info.target_param_rate2 );
			}

			if(eGroup.ALL_DMG_RECEIVED == target_param3_group)
			{
				if( false == string.IsNullOrEmpty( general_param_texts ) ) allDmgReceived_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_MATA );
				allDmgReceived_param_texts += this.target_param_text3;
				allDmgReceived_param_texts += GetTemplateTextForAllDamageReceived( this.skill_info.target_param_rate3 );
			}


			// １群目もMIKATAの文言もなかったらMIKATAとGAをつける
			bool isDamageReceived1And2Handling = false;
			bool isDamageReceived1And3Handling = false;
			string withLast_general_param_texts = string.Empty;
			if( string.IsNullOrEmpty( general_param_texts ) && string.IsNullOrEmpty( mikata_param_texts ) )
			{
				withLast_general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_MIKATA );
				withLast_general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_GA );
			}

			// ３群目の対象パラメータをまとめたもの。『被ダメ量ビースト、' '、' '』の集まり。
			// ３群目が一つでもある場合は、１群目か２群目か3群目のどれかがあるのでMATAが必要
			if(eGroup.DMG_RECEIVED == target_param1_group)
			{
				// MATA
				if( false == string.IsNullOrEmpty( general_param_texts ) || false == string.IsNullOrEmpty( allDmgReceived_param_texts ) )  withLast_general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_MATA );
				// パラメータ名
				withLast_general_param_texts += this.target_param_text1;
				// TO??（対象２と同じレートの場合に入る）
				if(eGroup.DMG_RECEIVED == target_param2_group && this.skill_info.target_param_rate1 == this.skill_info.target_param_rate2)
				{
					// Parameters 1 and 2 share one phrase only when both are per-species
					// damage-received and their rates are exactly equal as floats; the flag then
					// keeps the parameter-2 block below from writing it again.
					withLast_general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_TO );
					withLast_general_param_texts += this.target_param_text2;
					isDamageReceived1And2Handling = true;
				}
				// TO??（対象３と同じレートの場合に入る）
				if(eGroup.DMG_RECEIVED == target_param3_group && this.skill_info.target_param_rate1 == this.skill_info.target_param_rate3)
				{
					// Parameter 3 is compared with rate1 regardless of parameter 2: rates 0.25,
					// 0.5, 0.25 give text1 TO text3 DMG_RECEIVED WO 25 PERCENT GENSYO, then MATA
					// text2 with 50.
					withLast_general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_TO );
					withLast_general_param_texts += this.target_param_text3;
					isDamageReceived1And3Handling = true;
				}
				// レート差
				withLast_general_param_texts += GetTemplateTextForDamageReceived( this.skill_info.target_param_rate1 );
			}

			// Unlike the parameter-1 block, this one always prepends MATA;
			// isDamageReceived1And3Handling is also set here when parameters 2 and 3 merge, since
			// either way parameter 3 has already been written.
			if(eGroup.DMG_RECEIVED == target_param2_group && false == isDamageReceived1And2Handling)
			{
				// MATA
				withLast_general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_MATA );
				// パラメータ名
				withLast_general_param_texts += this.target_param_text2;
				// TO??（対象３と同じレートの場合に入る）
				if(eGroup.DMG_RECEIVED == target_param3_group && this.skill_info.target_param_rate2 == this.skill_info.target_param_rate3)
				{
					withLast_general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_TO );
					withLast_general_param_texts += this.target_param_text3;
					isDamageReceived1And3Handling = true;
				}
				// レート差
				withLast_general_param_texts += GetTemplateTextForDamageReceived( this.skill_info.target_param_rate2 );
			}

			// Parameter 3 gets its own phrase only when neither parameter 1 nor parameter 2 took
			// it into a TO merge.
			if(eGroup.DMG_RECEIVED == target_param3_group && false == isDamageReceived1And3Handling)
			{
				// MATA
				withLast_general_param_texts += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_MATA );
				// パラメータ名
				withLast_general_param_texts += this.target_param_text3;
				// レート差
				withLast_general_param_texts += GetTemplateTextForDamageReceived( this.skill_info.target_param_rate3 );
			}


			// １群と２群と３群を合わせて、メインのテキストとする
			description_text += general_param_texts;
			// Final order: condition, target phrase, general phrases ending in NISURU, MIKATA GA,
			// all-damage-received phrases, then per-species phrases.
			description_text += mikata_param_texts + allDmgReceived_param_texts;
			description_text += withLast_general_param_texts;
			return description_text;
		}

		// targetで設定した値から、各テキストが属している群を判定して返す。
		private eGroup GetMatchGroup( SoulSkillManager.eSoulSkillTargetParam _target_param )
		{
			// Lists are checked in order and the first one holding the value wins; List.Contains
			// scans at most ten entries.
			if( SoulSkillTextLoader.GeneralGroup.Contains( _target_param ) )		return eGroup.GENERAL;
			if( SoulSkillTextLoader.AllDmgReceivedGroup.Contains( _target_param ) )	return eGroup.ALL_DMG_RECEIVED;
			if( SoulSkillTextLoader.DmgReceivedGroup.Contains( _target_param ) )	return eGroup.DMG_RECEIVED;
			return eGroup.NONE;
		}

		// 群1の文章を受け取る。
		private string GetTextForGroup1( string _target_param_text, float _target_param_rate, bool _is_first )
		{
			string description_text = string.Empty;
			// The full-width comma is written literally rather than fetched as a common text, so
			// it stays the same whatever the common text table holds.
			if( false == _is_first ) description_text += "、";
			description_text += _target_param_text;
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_WO );
			description_text += _target_param_rate.ToString();
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_BAI );
			return description_text;
		}

		// 群2の際に特別な超過文章を受け取る。
		private string GetTemplateTextForAllDamageReceived( float _target_param_rate )
		{
			// Rates are stored as fractions and shown as percentages, so 0.25 becomes 25.
			float rate = _target_param_rate * 100.0f;
			string description_text = string.Empty;
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_WO );
			description_text += rate.ToString();
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_PERCENT );
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_GENSYO );
			return description_text;
		}

		// 群3の際に特別な超過文章を受け取る。
		private string GetTemplateTextForDamageReceived( float _target_param_rate )
		{
			float rate = _target_param_rate * 100.0f;
			string description_text = string.Empty;
			// Differs from the all-damage template only by the leading DMG_RECEIVED key.
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_DMG_RECEIVED );
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_WO );
			description_text += rate.ToString();
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_PERCENT );
			description_text += StaticTextLoader.GetCommonTextByKey( COMMON_TEXT_GENSYO );
			return description_text;
		}

		// テキストの入力に不備が無いかを確認。
		public bool IsValid()
		{
			// Only the first target and first parameter are required; a missing condition, second
			// target or later parameter just leaves that part blank, while target_text1 is
			// required even when target1 is NONE and not printed.
			if ( null == target_text1 )
			{
				return false;
			}
			if ( null == target_param_text1 )
			{
				return false;
			}
			return true;
		}

		// 処理グループ
		private enum eGroup
		{
			/// <summary>
			/// NONE marks a parameter found in no list; Export writes nothing for it.
			/// </summary>
			NONE,
			GENERAL,			// 一般的なステータス群
			ALL_DMG_RECEIVED,	// 被ダメージ種類すべての群
			DMG_RECEIVED,		// 被ダメージ種
		}
	}

	// テキストデータの読み込みを行うための変数。最初に読み込まれたらstaticになり、以降はnew シーンされたらここが参照される。
	private static s_soul_skill_text mSoulSkillText;
	/// <summary>
	/// The first non-null load is kept in the static field for the rest of the run, while a null
	/// result leaves the field null so the next access tries again.
	/// </summary>
	private static s_soul_skill_text s_SoulSkillText
	{
		// テキストデータが未読み込みであれば読み込む
		get
		{
			if(mSoulSkillText == null)
			{
				mSoulSkillText = ABLoader.Load<s_soul_skill_text>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_soul_skill_text", true );
			}
			return mSoulSkillText;
		}
	}

	// 説明文を作成し、返す
	public static string GetDescription( GameClass.SoulSkillInfo _soul_skill_info )
	{
		// ヌルチェック
		if ( null == s_SoulSkillText )
		{
			// A missing table or a null skill yields an empty description rather than an
			// exception.
			return string.Empty;
		}
		if ( null == _soul_skill_info )
		{
			return string.Empty;
		}
		

		// 説明文を作成するための材料を集める
		TextMaker text_maker = new TextMaker();
		text_maker.skill_info = _soul_skill_info;

		// 条件
		s_soul_skill_text.Record conditions_info = s_SoulSkillText.records.Find(
			// 条件は、判別用の文字列と、番号が一致するものを探す
			x =>	(x.type == TYPE_CONDITIONS) &&
					(x.id == (int)_soul_skill_info.conditions) );
		// With no matching Conditions record, condition_text stays null and Export prints nothing
		// in its place.
		if( null != conditions_info )
		{
			text_maker.condition_text = conditions_info.text;
		}

		// 対象
		s_soul_skill_text.Record target_info_1 = s_SoulSkillText.records.Find(
			// 条件は、判別用の文字列と、番号が一致するものを探す
			x =>	(x.type == TYPE_TARGET) &&
					(x.id == (int)_soul_skill_info.target1) );
		s_soul_skill_text.Record target_info_2 = s_SoulSkillText.records.Find(
			// 条件は、判別用の文字列と、番号が一致するものを探す
			x =>	(x.type == TYPE_TARGET) &&
					(x.id == (int)_soul_skill_info.target2) );
		if( null != target_info_1 ) text_maker.target_text1 = target_info_1.text;
		if( null != target_info_2 ) text_maker.target_text2 = target_info_2.text;

		// 種類（変化する対象パラメータ）
		s_soul_skill_text.Record target_param_info_1 = s_SoulSkillText.records.Find(
			// 条件は、判別用の文字列と、番号が一致するものを探す
			x =>	(x.type == TYPE_TARGET_PARAM) &&
					(x.id == (int)_soul_skill_info.target_param1) );
		s_soul_skill_text.Record target_param_info_2 = s_SoulSkillText.records.Find(
			// 条件は、判別用の文字列と、番号が一致するものを探す
			x =>	(x.type == TYPE_TARGET_PARAM) &&
					(x.id == (int)_soul_skill_info.target_param2) );
		s_soul_skill_text.Record target_param_info_3 = s_SoulSkillText.records.Find(
			// 条件は、判別用の文字列と、番号が一致するものを探す
			x =>	(x.type == TYPE_TARGET_PARAM) &&
					(x.id == (int)_soul_skill_info.target_param3) );
		// Parameters 2 and 3 may lack a record; if such a parameter still falls in a group, its
		// phrase is written with an empty name but with its rate.
		if( null != target_param_info_1 ) text_maker.target_param_text1 = target_param_info_1.text;
		if( null != target_param_info_2 ) text_maker.target_param_text2 = target_param_info_2.text;
		if( null != target_param_info_3 ) text_maker.target_param_text3 = target_param_info_3.text;

		// テキストが正しく入力されていなかったらここで弾く
		if ( false == text_maker.IsValid() )
		{
			// IsValid is the only check before Export, so this rejects skills whose first target
			// or first parameter has no text record.
			return string.Empty;
		}
		
		// ここまで来たら、材料をまとめて文章を生成する
		return text_maker.Export();
	}

	// 対象パラメータの分類用
	private static List<SoulSkillManager.eSoulSkillTargetParam> GeneralGroup = new List<SoulSkillManager.eSoulSkillTargetParam>(){
			SoulSkillManager.eSoulSkillTargetParam.HP_VALUE,
			SoulSkillManager.eSoulSkillTargetParam.HP_RCOVERY,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_GIVEN
		};
	
	/// <summary>
	/// DAMAGE_RECEIVED sits apart from the per-species list, so its phrase uses the template
	/// without DMG_RECEIVED and is never joined to others with TO.
	/// </summary>
	private static List<SoulSkillManager.eSoulSkillTargetParam> AllDmgReceivedGroup = new List<SoulSkillManager.eSoulSkillTargetParam>(){
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED
		};

	/// <summary>
	/// Only parameters in this list take part in the TO merging in Export, and their phrases come
	/// last in the description.
	/// </summary>
	private static List<SoulSkillManager.eSoulSkillTargetParam> DmgReceivedGroup = new List<SoulSkillManager.eSoulSkillTargetParam>(){
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_BEAST,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_PLANT,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_DEMI,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_DEVIL,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_GOLEM,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_DRAGON,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_AQUA,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_SERPENT,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_INSECT,
			SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_BIGDRAGON
		};

}
