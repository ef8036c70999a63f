/*
 * Video player contract: play, pause, a playing flag, a Texture to draw, and float progress
 * events.
 */
using UnityEngine;
using System;

namespace Ixvalin.ComponentModel
{
	public interface IVideoPlayer
	{
		event Action<float> ProgressChanged;

		bool IsPlaying
		{
			get;
		}

		Texture Texture
		{
			get;
		}

		void Play();

		void Pause();
	}
}
