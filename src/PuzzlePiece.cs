/*
 * Unity component holding two inspector-editable settings; its Start and Update callbacks are
 * empty.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class PuzzlePiece : MonoBehaviour
{
    public bool m_destroyAfterTriggered;

    public PieceType m_pieceType = PieceType.Up;


    private void Start()
    {
    }

    private void Update()
    {
    }
}
