/*
 * Counts the player's collected items and discovered achievements, and gives the totals to compare
 * them against.
 */
using System;
using UnityEngine;
using SELVARIA.DB;

namespace SELVARIA.Core {
	public static class Stats {

		public static int GetCurrentItems () {
			int num = 0;
			foreach (PlayerDatum m in PlayerManager.GetAllItems()) {
				// Entries whose definition access throws are skipped rather than counted.
				try {
					if (m.def.type == LibraryItemType.Item) {
						num++;
					}
				}
				catch (Exception) {
				}
			}
			return num;
		}

		public static int GetTotalItems () {
			return 55;
		}

		public static int GetCurrentAchievements () {
			int num = 0;
			foreach (PlayerDatum m in PlayerManager.GetAllItems()) {
				// An achievement counts once its state is anything other than undiscovered.
				if (m.def.type == LibraryItemType.Achievement && m.state != LibraryItemState.undiscovered) {
					num++;
				}
			}
			return num;
		}

		public static int GetTotalAchievements () {
			return Library.GetAllOfType (LibraryItemType.Achievement).Length;
		}

	}
}
