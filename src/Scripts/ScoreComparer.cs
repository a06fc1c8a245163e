/*
 * Orders LeaderboardEntry values by their sco field for sorting, descending unless the constructor
 * is given Asc.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Amazon;
using Amazon.DynamoDBv2.DataModel;
using Amazon.Runtime;
using Amazon.CognitoIdentity;
using UnityEngine.SocialPlatforms;
using VelteVio;


namespace Daltebex.Dynamo
{
	/// <summary>
	/// This is an example of providing a custom comparer to the leaderboard.
	/// </summary>
	public class ScoreComparer : IComparer<LeaderboardEntry> {
		public enum Direction {
			Asc,
			Desc
		}
		/// <summary>
		/// Desc is the default, also used by the parameterless constructor.
		/// </summary>
		private Direction selectedDirection = Direction.Desc;

		public ScoreComparer() { }
		public ScoreComparer(Direction dir) { selectedDirection = dir; }

		public int Compare(LeaderboardEntry x, LeaderboardEntry y) {
			// Swapping the operands reverses the order: with x.sco 10 and y.sco 5, 5.CompareTo(10)
			// is negative, so the higher score sorts first.
			if(selectedDirection == Direction.Desc) return y.sco.CompareTo(x.sco);
			else return x.sco.CompareTo(y.sco);
		}
	}
}
