using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Slips mended where a comment's worked example met the code: the splash logo's sound.
	/// </summary>
	[Collection("Engine")]
	public class Rules1Tests
	{
		public Rules1Tests()
		{
			EngineHost.Reset();
		}

		// Seeds the engine's random numbers so that the next Random.Range(0, 100) gives _value.
		static void NextRoll(int _value)
		{
			int seed = 0;
			while (true)
			{
				Random.InitState(seed);
				if (Random.Range(0, 100) == _value)
				{
					Random.InitState(seed);
					return;
				}
				seed++;
			}
		}

		[Fact]
		public void Splash_plays_the_rare_logo_sound_at_its_stated_percentage()
		{
			// After the first run the rare sound plays for HAMMY_PROB (3) of 100 rolls: 0 to 2.
			PlayerPrefs.SetInt("HasPlayedGame", 1);
			System.Func<int, string> splash = (_roll) =>
			{
				NextRoll(_roll);
				GameObject go = new GameObject("Splash");
				go.AddComponent<SplashSceneController>();
				EngineHost.Step();
				return go.GetComponent<AudioSource>().clip.name;
			};
			Assert.Equal("SE_SoundLogo_Hammy", splash(2));
			Assert.Equal("SE_SoundLogo", splash(3));
		}
	}
}
