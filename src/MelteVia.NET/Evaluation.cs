/*
 * Copies a native evaluation handle into managed values: whether attack detection ran and whether
 * it found something, plus each finger's bounding box and NFIQ2 score. Also defines the event args
 * for display images.
 */
using System;
using System.Collections.Concurrent;

namespace MelteVia.NET {
	public struct EvaluationSegment {
		public int Left { get; set; }
		public int Top { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int NFIQ2 { get; set; }
	}

	public sealed class Evaluation {

		/// <summary>
		/// Every value is read here in the constructor, and any failing native query throws
		/// MelteViaException, so no partly filled Evaluation is returned.
		/// </summary>
		internal Evaluation(int handle) {

			bool attackDetectionExecuted;
			Assert.Succeeded(SafeNativeMethods.TL_Evaluation_WasAttackDetectionExecuted(handle, out attackDetectionExecuted));
			AttackDetectionExecuted = attackDetectionExecuted;

			bool attackDetected;
			Assert.Succeeded(SafeNativeMethods.TL_Evaluation_WasAttackDetected(handle, out attackDetected));
			AttackDetected = attackDetected;

			int fingerCount;
			Assert.Succeeded(SafeNativeMethods.TL_Evaluation_GetFingerCount(handle, out fingerCount));
			// Segments has one entry per reported finger; entry i holds the box and score native
			// code gives for finger index i, and a count of zero gives an empty array.
			Segments = new EvaluationSegment[fingerCount];
			for(int fingerIndex = 0; fingerIndex < fingerCount; fingerIndex++) {
				int left, top, width, height, nfiq2;
				Assert.Succeeded(SafeNativeMethods.TL_Evaluation_GetFingerBoundingBox(handle, fingerIndex, out left, out top, out width, out height));
				Assert.Succeeded(SafeNativeMethods.TL_Evaluation_GetNFIQ2Score(handle, fingerIndex, out nfiq2));
				Segments[fingerIndex] = new EvaluationSegment() { Left = left, Top = top, Width = width, Height = height, NFIQ2 = nfiq2 };
			}

		}

		public bool AttackDetectionExecuted { get; private set; }
		public bool AttackDetected { get; private set; }
		public EvaluationSegment[] Segments { get; private set; }

	}

	public sealed class DisplayImageAvailableEventArgs : EventArgs {

		internal DisplayImageAvailableEventArgs(Image image, float time) {
			Image = image;
			Time = time;
		}

		public Image Image { get; private set; }

		public float Time { get; private set; }

	}
}
