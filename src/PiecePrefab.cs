/*
 * Holds inspector references to a piece's direction, jump and dash UI transforms and sign
 * transforms; its Start and Update do nothing.
 */
using UnityEngine;

public class PiecePrefab : MonoBehaviour
{
	public Transform ArrowUpUI;
	public Transform ArrowDownUI;
	public Transform ArrowRightUI;
	public Transform ArrowLeftUI;
	public Transform JumpUI;
	public Transform DashUI;
	public Transform ArrowUpSign;
	public Transform ArrowDownSign;
	public Transform ArrowRightSign;
	public Transform ArrowLeftSign;
	public Transform JumpSign;
	public Transform DashSign;

	private void Start() {
	}
	
	private void Update() {
	}
}
