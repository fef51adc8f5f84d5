/*
 * Each physics step, moves this object by minus one ninth of the corner's displacement: a corner
 * moving +9 on x shifts this object by -1.
 */
using UnityEngine;

public class NewTextRotate : MonoBehaviour {

	[SerializeField]
	private GameObject _corner;
	
	private Vector3 _prevCornerPos;
	
	
	void Start () {
	
		_prevCornerPos =  _corner.transform.position;
	
	}
	
	void FixedUpdate() {
	
		Vector3 currentCornerPos = _corner.transform.position;
		
		Vector3 sizer = currentCornerPos - _prevCornerPos;
		
		_prevCornerPos = currentCornerPos;
		
		transform.position -= sizer / 9f;
	}
}
