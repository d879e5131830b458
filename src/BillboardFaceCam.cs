/*
 * Turns this object each LateUpdate to face Camera.main in the way faceCameraMode selects,
 * optionally turned half a turn about Y by rotY180. The component disables itself while its
 * renderer is invisible and re-enables when visible, so the rotation only runs while on screen.
 */
using UnityEngine;

public class BillboardFaceCam : MonoBehaviour {
	
	public ParticleRenderMode faceCameraMode = ParticleRenderMode.SortedBillboard;
	public bool rotY180 = false;
		
	/// <summary>
	/// Quaternion (0, 1, 0, 0) is a 180-degree rotation about Y, applied after the camera rotation
	/// to flip the facing.
	/// </summary>
	static Quaternion rotY180Quat = new Quaternion(0, 1, 0, 0);
	
	void LateUpdate () {
		adjustTransform(Camera.main.transform);
	}
	
	void OnBecameVisible(){
		enabled = true;
	}
	
	void OnBecameInvisible(){
		enabled = false;
	}
	
	void adjustTransform(Transform cameraTransfrom){
		switch (faceCameraMode)
		{
		case ParticleRenderMode.Billboard:
			if (rotY180) {
				// Looks from this object toward the camera when flipped and away from it
				// otherwise, keeping the camera's up direction.
				transform.rotation = Quaternion.LookRotation((cameraTransfrom.transform.position-transform.position).normalized, cameraTransfrom.up);
			} else {
				transform.rotation = Quaternion.LookRotation((transform.position-cameraTransfrom.transform.position).normalized, cameraTransfrom.up);
			}
			break;
		case ParticleRenderMode.SortedBillboard:
			if (rotY180) {
				transform.rotation = cameraTransfrom.rotation * rotY180Quat;
			} else {
				transform.rotation = cameraTransfrom.rotation;
			}
			break;
		case ParticleRenderMode.HorizontalBillboard:
			{
				float y;
				if (rotY180) {
					y = cameraTransfrom.eulerAngles.y + 180;
				} else {
					y = cameraTransfrom.eulerAngles.y;
				}
				// Lies flat with pitch 90 and follows only the camera's yaw; the vertical mode
				// below stays upright with the same yaw.
				transform.eulerAngles = new Vector3(90, y, 0);
			}
			break;
		case ParticleRenderMode.VerticalBillboard:
			{
				float y;
				if (rotY180) {
					y = cameraTransfrom.eulerAngles.y + 180;
				} else {
					y = cameraTransfrom.eulerAngles.y;
				}
				transform.eulerAngles = new Vector3(0, y, 0);
			}
			break;
		
		default:
			break;
		}
	}
}
