/*
 * Checks how DapiResponse reads a reply parsed by Json.Deserialize, and how DataModelHelpers turn
 * loaded JSON into numbers and models. Whole numbers from the parser arrive as long, which is why
 * the expected values carry L.
 */
using System;
using System.Collections.Generic;
using Legacy.Wellezo.Dravalin;
using Legacy.Wellezo.Dravalin.ZMiniJSON;
using Xunit;

public class DapiResponseTests
{
	private static DapiResponse Parse(string json)
	{
		return new DapiResponse((Dictionary<string, object>)Json.Deserialize(json));
	}

	[Fact]
	public void ErrorsCarryMessageTypeAndData()
	{
		// An error hash takes precedence over the top-level data key: Data comes from error.data,
		// here {retry: 3}, and not from the 1 beside it.
		DapiResponse withObject = Parse("{\"data\": 1, \"error\": {\"message\": \"Denied\", \"type\": \"auth\", \"data\": {\"retry\": 3}}}");
		Assert.True(withObject.Error);
		Assert.Equal("Denied", withObject.ErrorMessage);
		Assert.Equal("auth", withObject.ErrorType);
		Assert.Equal(3L, ((Dictionary<string, object>)withObject.Data)["retry"]);

		// Text in error.data is parsed in turn, so "[1, 2]" becomes a list of 1L and 2L; a missing
		// message or type falls back to a default.
		DapiResponse withText = Parse("{\"error\": {\"data\": \"[1, 2]\"}}");
		Assert.Equal("Unknown error", withText.ErrorMessage);
		Assert.Equal("unknown", withText.ErrorType);
		Assert.Equal(new List<object> { 1L, 2L }, withText.Data);

		DapiResponse notObject = Parse("{\"error\": \"boom\"}");
		Assert.Equal("No error hash given!", notObject.ErrorMessage);
		Assert.Equal("noErrorHashGiven", notObject.ErrorType);
		Assert.Null(notObject.Data);

		// A reply with neither a data key nor an error key also counts as an error.
		Assert.Equal("No error hash given!", Parse("{\"result\": 1}").ErrorMessage);
	}

	[Fact]
	public void SuccessNeedsOnlyTheDataKey()
	{
		DapiResponse response = Parse("{\"data\": null}");
		Assert.False(response.Error);
		Assert.Null(response.Data);
		Assert.Null(response.ErrorMessage);
	}

	private class Named : ILoadJson
	{
		public string Name;

		public bool LoadJson(object json)
		{
			Name = json as string;
			return Name != null;
		}
	}

	[Fact]
	public void ModelHelpersConvertAndRejectWholeLoads()
	{
		// Null becomes 0 and halves round to even: 2.5 gives 2 and 3.5 gives 4. Text that isn't a
		// number throws.
		Dictionary<string, long> amounts = DataModelHelpers.ConvertDictionaryValuesToLong((Dictionary<string, object>)Json.Deserialize("{\"gold\": null, \"gems\": 2.5, \"wood\": 3.5}"));
		Assert.Equal(0L, amounts["gold"]);
		Assert.Equal(2L, amounts["gems"]);
		Assert.Equal(4L, amounts["wood"]);
		Assert.Throws<FormatException>(() => DataModelHelpers.ConvertDictionaryValuesToLong(new Dictionary<string, object> { { "gold", "lots" } }));

		Named named;
		Assert.True(DataModelHelpers.LoadJsonOrDefault("Ann", out named));
		Assert.Equal("Ann", named.Name);
		Assert.False(DataModelHelpers.LoadJsonOrDefault(5L, out named));
		Assert.Null(named);

		Assert.Equal(2, DataModelHelpers.ListFromJsonOrDefault<Named>(new List<object> { "a", "b" }).Count);
		// A single element that Named rejects turns the whole list into null rather than a shorter
		// list.
		Assert.Null(DataModelHelpers.ListFromJsonOrDefault<Named>(new List<object> { "a", 1L }));
	}
}
