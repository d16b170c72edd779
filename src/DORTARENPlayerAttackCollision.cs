using UnityEngine;

public class DORTARENPlayerAttackCollision : MonoBehaviour {
    public  DORTARENPlayer m_PlayerClass;
    public PuzzlePlayer m_PuzPlayerClass;
    void Awake()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        // DORTARENPlayer takes priority; the puzzle player gets the hit only when no DORTARENPlayer is
        // assigned, and with neither set the hit is dropped.
        if (m_PlayerClass)
        {
            m_PlayerClass.OnAttackTriggerEnter(other);
        }
        else if(m_PuzPlayerClass)
        {
            m_PuzPlayerClass.OnAttackTriggerEnter(other);
        }
    }
}
