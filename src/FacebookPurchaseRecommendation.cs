/*
 * Plain JSON data classes for Newtonsoft.Json. A purchase record holds a plural title, a shareable
 * flag and a list of prices, each with an amount and a currency.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

[JsonObject]
public class FacebookPurchaseData
{
	[JsonProperty(PropertyName = "plural_title")]
	public string pluralTitle;

	[JsonProperty(PropertyName = "is_product_shareable")]
	public bool isSharable;

	[JsonProperty(PropertyName = "price")]
	public List<FacebookPrice> prices;
}

[JsonObject]
public class FacebookPrice
{
	[JsonProperty]
	public float amount;

	[JsonProperty]
	public string currency;
}
