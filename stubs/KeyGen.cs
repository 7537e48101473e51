// Stand-in for the product-key checker of the larger program, which cannot be had here.
// It is a licence check: this stand-in refuses every key.
using System;

namespace CyreZo
{
	public enum DistributionMode
	{
		CD
	}

	public enum TrialPeriod
	{
		OneMonth,
		TwoMonths,
		SixMonths,
		OneYear,
		NoTrialPeriod
	}

	public struct ProductKeyInfo
	{
		public DistributionMode DistMode;
		public TrialPeriod TrialPeriod;
	}

	public class KeyGen
	{
		public static void validateKey(string productKey)
		{
			throw new ApplicationException("Product key refused.");
		}

		public static ProductKeyInfo genProdKeyInfo(string productKey)
		{
			throw new ApplicationException("Product key refused.");
		}
	}
}
