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

		[Fact]
		public void PlaySoundPlaysOnItsChannel()
		{
			Harness.Boot();
			AudioSource source = MainManager.PlaySound("Damage0", 3);
			Assert.Same(MainManager.sounds[3], source);
			Assert.Equal("Damage0", source.clip.name);
			Assert.True(source.isPlaying);
			Assert.Equal(3, MainManager.SoundIsPlaying("Damage0"));
			// A free channel is taken when none is given; channel 3 is busy.
			Assert.NotSame(source, MainManager.PlaySound("Damage0"));
			MainManager.StopSound("Damage0");
			Assert.Equal(-1, MainManager.SoundIsPlaying("Damage0"));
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

		[Fact]
		public void CameraFollowsItsTargetWithinTheMapLimits()
		{
			Harness.NewGame();
			Transform rig = MainManager.MainCamera.transform.parent;
			MainManager.map.camlimitneg = new Vector3(-5, -5, -5);
			MainManager.map.camlimitpos = new Vector3(5, 5, 5);
			Transform target = new GameObject("target").transform;
			target.position = new Vector3(3, 0, 2);
			MainManager.SetCamera(target);
			Harness.Until(() => Vector3.Distance(rig.position, target.position) < 0.05f, 300);
			// Past the limit the rig stops at it.
			target.position = new Vector3(20, 0, -2);
			Harness.Frames(120);
			Assert.True(Vector3.Distance(rig.position, new Vector3(5, 0, -2)) < 0.05f, rig.position.ToString());
			Harness.NoErrors();
		}
	}
}
