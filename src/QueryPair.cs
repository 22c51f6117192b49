/*
 * Holds one query condition: a field name, a value to compare with, and a comparison kind, which
 * is Equals when none is given.
 */
using UnityEngine;

public struct QueryPair
{
	public enum QueryType { Equals, Greater, Less, GreaterOrEqual, LessOrEqual, Contains, NotEqual }

	public string Field;
	public object Value;
	public QueryType EvalType;

	public QueryPair(string field, object val)
	{
		Field = field;
		Value = val;
		EvalType = QueryType.Equals;
	}

	public QueryPair(string field, object val, QueryType eval)
	{
		Field = field;
		Value = val;
		EvalType = eval;
	}
}
