/*
 * Each frame moves a look point a fraction of the way toward _target and turns the object to face
 * it, which smooths the turn.
 */
using UnityEngine;

public class LookAtTarget : MonoBehaviour
{
    [SerializeField] private Transform _target;
    [SerializeField] private float _speed = 0.5f;
    private Vector3 _lookAtTarget;

	private void Update () {
        _lookAtTarget = Vector3.Lerp(_lookAtTarget, _target.position, Time.deltaTime * _speed);
        transform.LookAt(_lookAtTarget);
	}
}
