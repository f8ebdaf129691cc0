/*
 * Checks the prologue player and the scenario character controller without a scene. Each test
 * builds bare GameObjects, fills the private fields the code reads by reflection (mostly through
 * Host.Set, whose return value is the object set), and calls private per-frame methods such as
 * StmUpdatePrologue and UpdateCharacterColor directly. Passing a fixed delta to those methods
 * makes the fade and timing arithmetic exact. The results are then read back from label text,
 * sprite alpha or the serif window's private positions.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// The scenario and prologue players' own rules, run through their classes.
	/// </summary>
	[Collection("Engine")]
	public class ScenarioRulesTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// xUnit builds a new instance for every test, so each one starts from a reset engine with
		/// fresh SoundManager and GlobalObject objects that the scenario classes look up.
		/// </summary>
		public ScenarioRulesTests()
		{
			EngineHost.Reset();
			new GameObject("SoundManager").AddComponent<SoundManager>();
			new GameObject("Global").AddComponent<GlobalObject>();
		}

		[Fact]
		public void Prologue_message_skip_during_open_goes_to_the_next_line()
		{
			// Three records with ids 1 to 3; the empty voice fields keep each line silent.
			s_prologue data = ScriptableObject.CreateInstance<s_prologue>();
			for (int id = 1; id <= 3; id++)
			{
				data.records.Add(new s_prologue.Record { id = id, text = "line" + id, voice_path = "", voice_file = "" });
			}
			GameObject root = new GameObject("Prologue");
			Animator animator = root.AddComponent<Animator>();
			UILabel label = new GameObject("Label").AddComponent<UILabel>();
			PrologueController prologue = new PrologueController();
			prologue.skipType = PrologueController.eSkipType.Message;
			Set(prologue, "m_prologue_data", data);
			Set(prologue, "m_animator", animator);
			Set(prologue, "m_label_text", label);
			Set(prologue, "m_label_eff", new GameObject("LabelEff").AddComponent<UILabel>());
			Set(prologue, "m_curr_step", 1);
			Set(prologue, "m_next_step", 1);
			Set(prologue, "m_curr_prologue_data", data.records[0]);
			MethodInfo update = typeof(PrologueController).GetMethod("StmUpdatePrologue", Private);

			// The player taps while the first line is still opening.
			animator.Play("Open");
			// The skip is requested while the animator is in Open, so the first update sees it
			// mid-animation rather than on a resting line.
			prologue.RequestSkip();
			update.Invoke(prologue, null);
			// The close animation has played out; the next line is looked up.
			animator.Play("Default");
			update.Invoke(prologue, null);

			// The label shows the second record's text, not the first's, so the skip moved on to
			// the next line.
			Assert.Equal("line2", label.text);
		}
			[Fact]
		public void Removed_character_goes_once_its_fade_out_ends_on_one()
		{
			// The fields set below are the ones UpdateCharacterColor reads; the linear 0-to-1
			// curve makes alpha equal the fade's elapsed fraction.
			ScenarioCharaController chara = new GameObject("Chara").AddComponent<ScenarioCharaController>();
			typeof(ScenarioCharaController).GetField("m_character_prefab", Private).SetValue(chara, new GameObject("Prefab"));
			typeof(ScenarioCharaController).GetField("m_curve", Private).SetValue(chara, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
			typeof(ScenarioCharaController).GetField("m_character_sprite", Private).SetValue(chara, new GameObject("Character").AddComponent<SpriteRenderer>());
			typeof(ScenarioCharaController).GetField("m_curr_face_sprite", Private).SetValue(chara, new GameObject("Face").AddComponent<SpriteRenderer>());
			MethodInfo update = typeof(ScenarioCharaController).GetMethod("UpdateCharacterColor", Private);

			// A one second fade-out in four quarter-second frames lands exactly on 1.
			chara.RemoveCharacter(1f);
			// Four 0.25 s frames add up to the 1 s duration: 0.25, 0.5, 0.75, 1.0.
			for (int frame = 0; frame < 4; frame++)
			{
				update.Invoke(chara, new object[] { 0.25f });
			}
			// One more frame after the fade has reached 1 still returns true.
			Assert.True((bool)update.Invoke(chara, new object[] { 0.25f }));
			// The step lets the pending destroy finish; Unity's overloaded == then reports the
			// destroyed component as null.
			EngineHost.Step();

			Assert.True(chara == null);
		}

		[Fact]
		public void Speech_bubble_moves_from_where_the_character_stands_to_its_world_target()
		{
			ScenarioCharaController chara = new GameObject("Chara").AddComponent<ScenarioCharaController>();
			Set(chara, "m_character_prefab", new GameObject("Prefab"));
			Transform body = Set(chara, "m_transform_object", new GameObject("TransformObject").transform);
			// The body stands at x = -2 in world space.
			body.position = new Vector3(-2f, 0f, 0f);
			Camera camera = new GameObject("Camera").AddComponent<Camera>();
			camera.orthographic = true;
			ScenarioSerifWindow window = Set(chara, "m_serif_window", new GameObject("Serif").AddComponent<ScenarioSerifWindow>());
			// One orthographic camera serves as both the character camera and the window's own, so
			// the world position is carried into the window's space without any offset.
			Set(window, "m_character_camera", camera);
			Set(window, "m_my_camera", camera);

			chara.SetTargetPositionFromWorld(new Vector2(3f, 0f));

			// Compared to 3 decimal places: the start comes from the body (-2) and the target from
			// the given point (3).
			Assert.Equal(-2f, Get<float>(window, "m_start_position_x"), 3);
			Assert.Equal(3f, Get<float>(window, "m_target_position_x"), 3);
		}

		[Fact]
		public void Character_faded_out_shows_again_when_asked()
		{
			ScenarioCharaController chara = new GameObject("Chara").AddComponent<ScenarioCharaController>();
			Set(chara, "m_character_prefab", new GameObject("Prefab"));
			Set(chara, "m_curve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
			SpriteRenderer body = Set(chara, "m_character_sprite", new GameObject("Character").AddComponent<SpriteRenderer>());
			Set(chara, "m_curr_face_sprite", new GameObject("Face").AddComponent<SpriteRenderer>());
			MethodInfo update = typeof(ScenarioCharaController).GetMethod("UpdateCharacterColor", Private);
			// Hidden, as LoadImage leaves it; shown, faded out, then shown again.
			chara.gameObject.SetActive(false);
			// Each call uses a zero duration and is followed by one 0.1 s frame, so every change
			// is complete before the next; the last step is a show.
			foreach (bool show in new[] { true, false, true })
			{
				chara.SetActive(show, 0f);
				update.Invoke(chara, new object[] { 0.1f });
			}

			Assert.Equal(1f, body.color.a, 3);
		}

		[Fact]
		public void Character_whose_prefab_lacks_its_first_face_fades_in()
		{
			ScenarioCharaController chara = new GameObject("Chara").AddComponent<ScenarioCharaController>();
			Set(chara, "m_character_prefab", new GameObject("Prefab"));
			Set(chara, "m_transform_object", new GameObject("TransformObject").transform);
			Set(chara, "m_curve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
			SpriteRenderer body = Set(chara, "m_character_sprite", new GameObject("Character").AddComponent<SpriteRenderer>());
			// No Normal face in the prefab: LoadImage's ForceSetFace left no current face, and hid it.
			chara.gameObject.SetActive(false);

			// Linear curve, 1 s fade and one 0.25 s frame: alpha is 0.25 / 1 = 0.25, so the
			// fade-in starts from zero even though no face sprite is set.
			chara.SetActive(true, 1f);
			chara.CharacterUpdate(0.25f);

			Assert.Equal(0.25f, body.color.a, 3);
		}
	}
}
