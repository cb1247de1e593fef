/*
 * Turns a pinned rotation gesture into a combination dial. Each gesture step rotates the body,
 * snaps it to a dial division and counts a tick, and turning back the other way by more than half
 * a division sets a combination number. FixedUpdate reads the current division and totals how far
 * the dial has turned. Past resetRotations full turns, combination progress is cleared. After more
 * than 15 ticks and more than one selection, the vault item advances. Release gives the body an
 * angular velocity and snaps it once more.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;

namespace SELVARIA.Proto
{
	public class AG801_Vault_SpinnerController : MonoBehaviour, Toolkit.IResetable
	{
		public int resetRotations = 2;
		
		[Tooltip("Less than 1 slows rotation. Greater than 1 speeds up rotation.")]
		public float rotationMultiplier = 1.0f;

		public float dialDivisions;
		public int startNumber;
		public bool tapToOpen;
		
		// Properties
		PinnedTransformGesture transformGesture;
		TapGesture tapGesture;
		Rigidbody rigidBody;

		Vector3 lastVelocity;
		SpinnerDirection lastDirection;
		float lastDirectionChangeAngle;
		
		bool isAngleChanging = false;

		float resetDistance;
		float currentResetDistance;

		int lastNumber;
		float angleThreshold;
		float accumulatedAngleDelta;
		
		int numTicks;
		const int minTicks = 15;

		int numSelected;
		const int minSelected = 1;
		
		int currentNumber;
		bool isUnlocked;

		bool preventUserPuzzleInput;

		void Awake()
		{
			if (transformGesture == null)
			{
				transformGesture = GetComponent<PinnedTransformGesture>();
			}
			if (tapGesture == null)
			{
				tapGesture = GetComponent<TapGesture>();
			}

			if (rigidBody == null)
			{
				rigidBody = GetComponent<Rigidbody>();
			}

			// angleThreshold is half a division in degrees. For example, 40 divisions give
			// 360/40/2 = 4.5. resetDistance counts divisions, so 2 rotations of 40 give 80.
			angleThreshold = 360.0f / dialDivisions / 2.0f;
			resetDistance = resetRotations * dialDivisions;

			ResetContent();
		}

		void FixedUpdate()
		{
			if (preventUserPuzzleInput)
				return;

			currentNumber = GetDivisionFromAngle(rigidBody.transform.localRotation);

			if (lastDirection == SpinnerDirection.Clockwise && currentNumber > lastNumber)
			{
				// going one way, but currentNumber is greater than the lastNumber (will happen going clockwise for example when going from 0 to n, will think we are going the same way even though
				// we went around 360 degrees to get to n)
				currentResetDistance += (dialDivisions - currentNumber) + lastNumber;
			}
			else if (lastDirection == SpinnerDirection.CounterClockwise && currentNumber < lastNumber)
			{
				// in case we are going bakwards from 0 to n and we aren't catching this change automatically
				currentResetDistance += (dialDivisions - lastNumber) + currentNumber;
			}
			else
			{
				// expected change. change in a number in 1, so we don't need to add a difference between the currentNumber and the lastNumber
				currentResetDistance += Math.Abs(lastNumber - currentNumber);
			}
			
			lastNumber = currentNumber;
			// Each selection and each reset zero currentResetDistance, so only division steps
			// since then count toward clearing.
			if (currentResetDistance > resetDistance)
			{
				ResetCombination();
			}
		}

		void OnEnable()
		{
			transformGesture.Transformed += transformHandler;
			transformGesture.TransformStarted += startTransformHandler;
			transformGesture.TransformCompleted += endTransformHandler;
			tapGesture.Tapped += tapHandler;

			Debug.Log("Spinner enabled.");
		}

		void OnDisable()
		{
			if (transformGesture != null)
			{
				transformGesture.Transformed -= transformHandler;
				transformGesture.TransformStarted -= startTransformHandler;
				transformGesture.TransformCompleted -= endTransformHandler;
			}
			
			if (tapGesture != null)
			{
				tapGesture.Tapped -= tapHandler;
			}

			Debug.Log("Spinner disabled.");
		}

		public int GetCurrentNumber()
		{
			return currentNumber;
		}

		public string GetState()
		{
			if (isUnlocked)
				return "unlocked";
			else
				return "locked";
		}

		int GetDivisionFromAngle(Quaternion q)
		{
			// When the axis is a unit basis vector, the dot product picks the Euler angle about
			// that axis, which lies in 0 to 360.
			float angle = Vector3.Dot(transformGesture.RotationAxis, q.eulerAngles);
			return GetDivisionFromAngle(angle);
		}

		int GetDivisionFromAngle(float angle)
		{
			float normalized = angle / 360.0f;
			// Angles near 360 round up to dialDivisions and wrap to 0. For example, with 40
			// divisions, 357 degrees gives round(39.67) = 40, then 0, plus startNumber.
			int division = (int)Math.Round(normalized * dialDivisions);

			if (division >= dialDivisions)
			{
				division = 0;
			}

			return division + startNumber;
		}

		SpinnerDirection GetDirection(float deltaAngle)
		{
			// Positive deltas count as counter-clockwise, and zero falls into clockwise.
			if (deltaAngle > 0.0f)
			{
				return SpinnerDirection.CounterClockwise;
			}
			else
			{
				return SpinnerDirection.Clockwise;
			}
		}

		void SetCombinationNumber()
		{
			SFXManager.Instance.PlaySound("safe_locked");
			currentResetDistance = 0.0f;
			
			numSelected += 1;

			// Both counters must beat their minimums, so at least 16 ticks and 2 selections are
			// needed. Each later selection calls AdvanceState again.
			if (numTicks > minTicks && numSelected > minSelected)
			{
				PlayerManager.GetItem("vault").AdvanceState();
			}

			Debug.Log("Changed!");
		}

		void ResetCombination()
		{
			Debug.Log("Reset combination");

			currentResetDistance = 0.0f;

			lastVelocity = new Vector3(0.0f, 0.0f, 0.0f);
			lastDirection = SpinnerDirection.None;
			lastDirectionChangeAngle = 0.0f;

			accumulatedAngleDelta = 0.0f;

			numTicks = 0;
			numSelected = 0;

			isAngleChanging = false;
			isUnlocked = false;
			preventUserPuzzleInput = false;
		}

		public void ResetContent()
		{
			Debug.Log("Reset content");

			currentNumber = startNumber;
			lastNumber = currentNumber;
			rigidBody.transform.localRotation = Quaternion.AngleAxis(0.0f, transformGesture.RotationAxis);
			// lastVelocity is zero here, because only ResetCombination assigns it.
			rigidBody.angularVelocity = lastVelocity;

			ResetCombination();

			Debug.Log("Spinner started.");
		}

		void SnapInPlace(SpinnerDirection dir)
		{
			// Reads the angle about the gesture axis, as GetDivisionFromAngle does.
			float currentAngle = Vector3.Dot(transformGesture.RotationAxis, rigidBody.transform.localRotation.eulerAngles);
			if (dir == SpinnerDirection.CounterClockwise)
			{
				// Shifting by half a division before rounding pushes the snap one division in the
				// drag direction. For example, with 9-degree divisions, a counter-clockwise angle
				// of 10 becomes 14.5, which rounds to 18 rather than 9.
				currentAngle += angleThreshold;
			}
			else if (dir == SpinnerDirection.Clockwise)
			{
				currentAngle -= angleThreshold;
			}

			rigidBody.transform.localRotation = Quaternion.AngleAxis(GetSnapToAngle(currentAngle), transformGesture.RotationAxis);
			accumulatedAngleDelta = 0.0f;

			SFXManager.Instance.PlaySound("safe_tick");

			numTicks += 1;
			currentNumber = GetDivisionFromAngle(rigidBody.transform.localRotation);
		}

		float GetSnapToAngle(float currentAngle)
		{
			float totalPerNumber = angleThreshold * 2;
			return Mathf.Round(currentAngle / totalPerNumber) * totalPerNumber;
		}

		void transformHandler(object sender, EventArgs e)
		{
			if (preventUserPuzzleInput)
				return;

			float deltaAngle = transformGesture.DeltaRotation * rotationMultiplier;
			var rotationAxis = transformGesture.RotationAxis;

			accumulatedAngleDelta += deltaAngle;
			rigidBody.transform.localRotation *= Quaternion.AngleAxis(deltaAngle, rotationAxis);
			var direction = GetDirection(deltaAngle);

			// A snap fires once the drag gathered since the last snap exceeds an eighth of a
			// division, which is 1.125 degrees for 9-degree divisions.
			if (Mathf.Abs(accumulatedAngleDelta) > angleThreshold / 4)
			{
				SnapInPlace(direction);
			}

			float currentAngle = Vector3.Dot(rotationAxis, rigidBody.transform.localRotation.eulerAngles);

			if (lastDirection == SpinnerDirection.None)
			{
				lastDirection = GetDirection(deltaAngle);
				lastDirectionChangeAngle = Vector3.Dot(rotationAxis, rigidBody.transform.localRotation.eulerAngles);
			}

			// Detection takes two calls. One records the angle, and a later one acts only after
			// more than half a division of movement; it then sets a number if the direction
			// differs from the last one.
			if (isAngleChanging)
			{
				// Check Direction change.
				if (Math.Abs(currentAngle - lastDirectionChangeAngle) > angleThreshold)
				{
					// Check if direction is different from last time.
					if (lastDirection != direction)
					{
						SetCombinationNumber();
					}
					else
					{
						Debug.Log("No direction change.");
					}

					lastDirection = direction;
					isAngleChanging = false;
				}
				else
				{
					// Not enough movement to count.
					Debug.Log("Checking angle threshold...");
				}
			}
			else
			{
				// Remember this angle and look for more movement in the proper direction.
				lastDirectionChangeAngle = currentAngle;
				isAngleChanging = true;
			}
		}

		void startTransformHandler(object sender, EventArgs e)
		{
			Debug.Log("Spinner start transform.");
			// Zeroing angular velocity when the gesture starts keeps leftover spin from adding to
			// the finger's rotation.
			rigidBody.angularVelocity = Vector3.zero;
		}

		private void endTransformHandler(object sender, EventArgs e)
		{
			if (GameManager.state == GameState.AR)
			{
				// In AR state only Y rotation stays free, and spin about Y is the negated Z of
				// lastVelocity. Otherwise only Z rotation stays free.
				rigidBody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
				rigidBody.angularVelocity = new Vector3(0.0f, -1 * lastVelocity.z, 0.0f);
			} else
			{
				rigidBody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
				rigidBody.angularVelocity = lastVelocity;
			}

			// None applies no half-division shift, so release snaps to the nearest division and
			// counts one tick.
			SnapInPlace(SpinnerDirection.None);
		}

		void tapHandler(object sender, EventArgs e)
		{
			if (tapToOpen)
			{
				Debug.Log("Tapped auto-solver");
			}
		}
	}
}
