/*
 * A named, ordered list of frames. Length adds up every frame's duration, so it is zero when the
 * list is empty.
 */
using System;
using System.Collections.Generic;

namespace Sprites {
	public class SpriteAnimation {
		public string name;
		public List<Frame> frames;

		public TimeSpan Length {
			get {
				TimeSpan length = TimeSpan.Zero;
				foreach (Frame frame in frames)
					length += frame.length;
				return length;
			}
		}

		public SpriteAnimation(string name) {
			this.name = name;
			frames = new List<Frame>();
		}

		public void AddFrame(Frame frame) {
			frames.Add(frame);
		}
	}
}
