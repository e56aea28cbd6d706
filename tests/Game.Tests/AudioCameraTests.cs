using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// MainManager's music, sound channels, screen shake and the camera follow, on the running game.
	/// </summary>
	public class AudioCameraTests
	{
		static MainManager M => MainManager.instance;

		[Fact]
		public void ChangeMusicByNameFadesToTheNewTrack()
		{
			Harness.Boot();
			Harness.Until(() => MainManager.musiccoroutine == null && MainManager.music[0].isPlaying && MainManager.music[0].clip.name == "Title", 600);
			MainManager.ChangeMusic("Bounty");
			Assert.Equal((int)MainManager.Musics.Bounty, MainManager.musicids[0]);
			Assert.NotNull(MainManager.musiccoroutine);
			// The title track fades down first, then the new one fades up to the music volume.
			Harness.Frames(2);
			Assert.Equal("Title", MainManager.music[0].clip.name);
			Assert.True(MainManager.music[0].volume < MainManager.musicvolume);
			Harness.Until(() => MainManager.musiccoroutine == null, 300);
			Assert.Equal("Bounty", MainManager.music[0].clip.name);
			Assert.True(MainManager.music[0].isPlaying);
			Assert.Equal(MainManager.musicvolume, MainManager.music[0].volume);
			Harness.NoErrors();
		}

		// |sound| plays on the channel it names; with none, on a free one (channel 3 is busy).
		[Fact]
		public void SoundCommandPlaysOnItsChannel()
		{
			Harness.Boot();
			MainManager.DialogueText("|sound,Damage0,3||sound,Damage0|");
			Harness.Frames(2);
			Assert.Equal("Damage0", MainManager.sounds[3].clip.name);
			Assert.True(MainManager.sounds[3].isPlaying);
			Assert.Equal(2, System.Array.FindAll(MainManager.sounds, s => s.isPlaying && s.clip.name == "Damage0").Length);
			Harness.NoErrors();
		}

		[Fact]
		public void ShakeScreenReturnsToRest()
		{
			Harness.NewGame();
			Harness.Frames(60);
			Vector3 rest = MainManager.MainCamera.transform.localPosition;
			MainManager.ShakeScreen(0.5f, 0.2f);
			Harness.Frames(2);
			Assert.NotEqual(Vector3.zero, MainManager.screenshake);
			Assert.NotEqual(rest, MainManager.MainCamera.transform.localPosition);
			Harness.Frames(15);
			Assert.Equal(Vector3.zero, MainManager.screenshake);
			Harness.Frames(2);
			Assert.True(Vector3.Distance(rest, MainManager.MainCamera.transform.localPosition) < 0.01f);
			Harness.NoErrors();
		}

		// The camera follows the leader as it walks, and stops at the map's camera limit.
		[Fact]
		public void CameraFollowsTheLeaderWithinTheMapLimits()
		{
			Harness.NewGame();
			Transform rig = MainManager.MainCamera.transform.parent, leader = MainManager.player.transform;
			Vector3 start = leader.position;
			MainManager.map.camlimitpos.x = start.x + 1;
			Harness.Hold(3, 60);
			Harness.Frames(120);
			Assert.True(leader.position.x > start.x + 1.5f);
			Assert.True(Vector3.Distance(rig.position, new Vector3(start.x + 1, leader.position.y, leader.position.z)) < 0.05f, rig.position.ToString());
			Harness.NoErrors();
		}

		// An event darkens the letterbox bars; they clear once it ends.
		[Fact]
		public void AnEventFadesTheLetterboxInAndOut()
		{
			Harness.NewGame();
			SpriteRenderer bar = MainManager.GUICamera.transform.Find("Letterbox0").GetComponent<SpriteRenderer>();
			MainManager.DialogueText("|event,true|");
			Harness.Frames(60);
			Assert.True(bar.color.a > 0.99f);
			MainManager.DialogueText("|event,false|");
			Harness.Frames(60);
			Assert.True(bar.color.a < 0.01f);
			Harness.NoErrors();
		}

		// |scorecheck| draws the camera into a texture at 80% (downsample 2) that the GUI camera's
		// quad shows; confirm puts the camera back on the screen.
		[Fact]
		public void ScoreboardDownsamplesTheCameraUntilConfirm()
		{
			Harness.NewGame();
			GameObject quad = MainManager.GUICamera.transform.GetChild(0).gameObject;
			MainManager.DialogueText("|scorecheck|");
			Harness.Until(() => MainManager.MainCamera.targetTexture != null, 300);
			Assert.Equal(1536, MainManager.MainCamera.targetTexture.width);
			Assert.Equal(864, MainManager.MainCamera.targetTexture.height);
			Assert.True(quad.activeSelf);
			Harness.Frames(240);
			Harness.Press(4);
			Harness.Until(() => MainManager.MainCamera.targetTexture == null, 300);
			Assert.False(quad.activeSelf);
			Harness.NoErrors();
		}
	}
}
