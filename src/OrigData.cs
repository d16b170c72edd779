/*
 * Stores a fixed set of values, either dimensions, offset and scale or a single alpha, each
 * exposed through a read-only property.
 */
using UnityEngine;

public class OrigData
{
	private float		m_maxWidth;
	private float		m_maxHeight;
	private Vector2		m_pixelOffset	= Vector2.zero;
	private Vector3		m_origScale		= Vector3.zero;
	private float		m_origAlpha;
	
	public OrigData(float w, float h, Vector2 offset, Vector3 scale)
	{
		m_maxWidth		= w;
		m_maxHeight		= h;
		m_pixelOffset	= offset;
		m_origScale		= scale;
	}

	/// <summary>
	/// Only alpha is set here; width, height, offset and scale stay zero.
	/// </summary>
	public OrigData(float alpha)
	{
		m_origAlpha = alpha;
	}
	
	public float	maxWidth {
		get {
			return m_maxWidth;
		}
	}
	
	public float	maxHeight {
		get {
			return m_maxHeight;
		}
	}
	
	public Vector2	pixelOffset {
		get {
			return m_pixelOffset;
		}
	}
	
	public Vector3	origScale {
		get {
			return m_origScale;
		}
	}
	
	public float origAlpha {
		get {
			return m_origAlpha;
		}
	}
}
