/*
 * One animation frame: a strip cell index, its file, and a duration converted from milliseconds.
 */
using System;

namespace Sprites {
	public struct Frame {
		public int id;
		public TimeSpan length;
		public string file;

		public Frame(int id, int length, string file) {
			this.id = id;
			this.length = new TimeSpan(0, 0, 0, 0, length);
			this.file = file;
		}
	}
}
