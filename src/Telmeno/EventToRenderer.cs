/*
 * Tints the materials of the m_targetList renderers on an event. Start collects their distinct
 * shared materials, gives each one a copy, moves the renderers onto the copies and saves the
 * copies' original colors. OnEvent with true darkens or replaces those colors, and with false
 * restores the saved values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace Telmeno
{
	//-----------------------------------
	// EventToRenderer
	//-----------------------------------
	public class EventToRenderer : Telmeno.EventListener
	{
		
		public Renderer[]	m_targetList;
		public string[]		m_targetProperties;
		public Material[] m_targetMaterials;
		public Color m_targetColor = Color.white;
		public float m_alphaColor = 0.5f;
		public bool m_forceColor = false;
		
		
		Dictionary<iVector3, Color> m_origColor;
		private System.Collections.ArrayList m_matArray;
		//-----------------------------------
		void Start () {
			
			m_matArray = new System.Collections.ArrayList();
			foreach(Renderer renderer in m_targetList)
			{
				if (!m_matArray.Contains(renderer.sharedMaterial))
					m_matArray.Add(renderer.sharedMaterial);
			}
			
			// The original materials fill the first half and the copies the second half. For
			// example, 3 materials give 6 slots, with the copy of slot 0 at slot 3. Any value set
			// in the inspector is overwritten.
			m_targetMaterials = new Material[m_matArray.Count*2];
			
			for (int i=0; i<m_matArray.Count; i++)
				m_targetMaterials[i] = m_matArray[i] as Material;
			
			for (int i=m_matArray.Count; i<m_matArray.Count*2; i++)
			{
				m_targetMaterials[i] = new Material(m_targetMaterials[i-m_matArray.Count].shader);
				m_targetMaterials[i].CopyPropertiesFromMaterial(m_targetMaterials[i-m_matArray.Count]);
			}
			
			foreach(Renderer renderer in m_targetList)
			{
				for (int j=0; j<m_matArray.Count; j++)
				{
					// Renderers that used the same material now share one copy, so they are tinted
					// together, and the original assets are left untouched.
					if (renderer.sharedMaterial == m_targetMaterials[j])
						renderer.sharedMaterial = m_targetMaterials[j + m_matArray.Count];
				}
			}
			
			m_origColor = new Dictionary<iVector3, Color>();
			for (int j=m_matArray.Count; j<m_matArray.Count*2; j++)
			{
				
			Material[] mats = new Material[1] { m_targetMaterials[j] };

			for (int i = 0; i < mats.Length; ++i)
			{
				for (int s = 0; s < m_targetProperties.Length; ++s)
				{
					if (mats[i].HasProperty(m_targetProperties[s]))
					{
						// The key is (slot j in the second half, i, which is always 0 because mats
						// holds one material, property index s). Only properties the material
						// actually has are stored.
						m_origColor[new iVector3(j, i, s)] = mats[i].GetColor(m_targetProperties[s]);
					}
				}
			}
			
			}
		}
		
		protected override bool OnEvent (string eventID, Object origSource, 
			bool paramBool, string paramString, object[] paramEX)
		{
			
			for (int j=m_targetMaterials.Length/2; j<m_targetMaterials.Length; j++)
			{
					
			Material[] mats = new Material[1] { m_targetMaterials[j] };

			for (int i = 0; i < mats.Length; i++)
			{
				for (int s = 0; s < m_targetProperties.Length; s++)
				{	
					if (mats[i].HasProperty(m_targetProperties[s]))
					{
						if (paramBool)
						{
							if (m_forceColor)
								mats[i].SetColor(m_targetProperties[s], m_targetColor);
							else
							{
								Color color = mats[i].GetColor(m_targetProperties[s]);
								// Alpha is kept, and repeated true events compound: 0.5 applied
								// twice leaves a quarter of the original RGB.
								color.r *= m_alphaColor;
								color.g *= m_alphaColor;
								color.b *= m_alphaColor;
								
								mats[i].SetColor(m_targetProperties[s], color);
							}
						}
						else
							mats[i].SetColor(m_targetProperties[s], 
											m_origColor[new iVector3(j,i,s)]);
					}
				}
			}
			}
			return true;
		}
	}
}
