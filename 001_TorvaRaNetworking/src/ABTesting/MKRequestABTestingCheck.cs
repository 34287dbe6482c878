/*
 * Data shapes for A/B testing: a check request, an assignment request naming a test id, and a
 * response with the assigned test and the available tests, each defined by conditions, a date
 * window and JSON.
 */
using System;
using System.Collections.Generic;

namespace TorvaRa.Networking.ABTesting
{
	public class MKRequestABTestingCheck : MKRequestBody
	{
	}

	public class MKTestingResponse
	{
		public AssignedTest assignedTest;
		public List<TestDefinition> availableTests;
	}

	public class MKRequestABTestingAssignment : MKRequestBody
	{
		public string testId;
		public MKRequestABTestingAssignment( string testId )
		{
			this.testId = testId;
		}
	}

	/// <summary>
	/// Each alias names the same value as its pair, so GreaterThan and Greater compare equal and
	/// cannot be told apart once stored.
	/// </summary>
	public enum ConditionOperator
	{
		Greater,
		Lesser,
		Equal,
		NotEqual,
		GreaterThan = Greater,
		LessThan = Lesser,
		Equals = Equal,
		NotEquals = NotEqual,
	}

	public enum ConditionType
	{
		Int,
		Float,
		Bool,
		Long,
		DateTime,
		Custom,
		Integer = Int,
		Boolean = Bool,
	}

	public struct TestCondition
	{
		public string key;
		public ConditionOperator opr;
		public string value;
		public ConditionType type;
	}

	public class TestDefinition
	{
		public string test;
		public TestCondition[] conditions;
		public DateTime startDate;
		public DateTime endData;
		public string json;
	}

	public class AssignedTest
	{
		public int testGroup;
		public TestDefinition test;
	}
}
