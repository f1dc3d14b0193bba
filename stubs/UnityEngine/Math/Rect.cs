// Stand-in for UnityEngine's Rect (engine is not here): an axis-aligned rectangle from x, y, width, height; only the members the game calls.
using System;

namespace UnityEngine {
	[Serializable]
	public struct Rect {
		float m_x;
		float m_y;
		float m_width;
		float m_height;

		public Rect(float x, float y, float width, float height) {
			m_x = x;
			m_y = y;
			m_width = width;
			m_height = height;
		}

		public Rect(Vector2 position, Vector2 size) {
			m_x = position.x;
			m_y = position.y;
			m_width = size.x;
			m_height = size.y;
		}

		public float x { get { return m_x; } set { m_x = value; } }
		public float y { get { return m_y; } set { m_y = value; } }
		public float width { get { return m_width; } set { m_width = value; } }
		public float height { get { return m_height; } set { m_height = value; } }

		public float xMin { get { return m_x; } }
		public float yMin { get { return m_y; } }
		public float xMax { get { return m_x + m_width; } }
		public float yMax { get { return m_y + m_height; } }

		// Inside when min <= point < max on both axes (a negative width or height counts the other way).
		public bool Contains(Vector2 point) {
			float x0 = Math.Min(xMin, xMax), x1 = Math.Max(xMin, xMax);
			float y0 = Math.Min(yMin, yMax), y1 = Math.Max(yMin, yMax);
			return point.x >= x0 && point.x < x1 && point.y >= y0 && point.y < y1;
		}

		public override string ToString() {
			return "(x:" + m_x.ToString("F2") + ", y:" + m_y.ToString("F2") + ", width:" + m_width.ToString("F2") + ", height:" + m_height.ToString("F2") + ")";
		}
	}
}
