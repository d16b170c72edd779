/*
 * Item in a trigger that passes its own game object to a Player-tagged collider via MessageGetItem
 * until MessagePickuped sets the picked-up flag. A label mirrors the public stock count.
 */
using UnityEngine;

public class PowerItem : MonoBehaviour {
    public ItemType m_itemType;
    public int m_stock = 1;
    public float m_intensity = 50.0f;
    public UILabel m_textLabel;
	
    private bool m_pickuped;
    private int m_prevStock;
	void Start () {
        m_prevStock = m_stock;

        if (m_textLabel != null)
        {
            m_textLabel.text = m_stock.ToString();
        }
	}
	
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !m_pickuped)
        {
            other.SendMessage("MessageGetItem", this.gameObject);
        }
    }

    private void MessagePickuped()
    {
        m_pickuped = true;
    }
	
	void Update () {
        // Rewrite the label only when m_stock differs from the last value seen, so changes made
        // elsewhere show on the next Update.
        if (m_prevStock != m_stock)
        {
            m_prevStock = m_stock;

            if (m_textLabel != null)
            {
                m_textLabel.text = m_stock.ToString();
            }
        }
	}
}
