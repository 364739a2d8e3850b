/*
 * Checks ResourceAmount as a per-good amount: all-or-nothing subtraction, comparisons that must
 * hold for each good, arithmetic and text.
 */
using Assets.Code;
using Xunit;

public class ResourceAmountTests
{
	/// <summary>
	/// Builds an amount by adding one single-good amount per good; stone defaults to 0.
	/// </summary>
	static ResourceAmount Of(int wheat, int wood, int stone = 0)
	{
		var r = ResourceAmount.Make(FreeResourceType.Wheat, wheat);
		r.Add(ResourceAmount.Make(FreeResourceType.Tree, wood));
		r.Add(ResourceAmount.Make(FreeResourceType.Stone, stone));
		return r;
	}

	[Fact]
	public void TrySubtractTakesTheWholeCostOrNothing()
	{
		var stock = Of(10, 5);
		// 10,5 minus 4,5 leaves 6,0. The next subtraction of 1,1 fails on wood and leaves every
		// good unchanged.
		Assert.True(stock.TrySubtract(Of(4, 5)));
		Assert.True(stock == Of(6, 0));

		Assert.False(stock.TrySubtract(Of(1, 1)));
		Assert.True(stock == Of(6, 0));
	}

	[Fact]
	public void TrySubtractAppliesNegativeCostPartsAndIgnoresDebtAtZeroCost()
	{
		var stock = Of(0, 0, -3);
		// Subtracting -2 wheat adds 2. Stone's -3 stays as it is because the cost has no stone.
		Assert.True(stock.TrySubtract(Of(-2, 0)));
		Assert.Equal(2, stock.Get(FreeResourceType.Wheat));
		Assert.Equal(-3, stock.Get(FreeResourceType.Stone));
	}

	[Fact]
	public void ComparisonsHoldOnlyForEveryGood()
	{
		var a = Of(5, 0);
		var b = Of(0, 1);
		// Neither a >= b nor a <= b holds, since each has a good the other lacks.
		Assert.False(a >= b);
		Assert.False(a <= b);
		Assert.True(Of(5, 1) >= b);
		// > fails on wood (1 is not above 1), and > 0 fails on stone (0).
		Assert.False(Of(5, 1) > b);
		Assert.False(Of(5, 1) > 0);
		Assert.True(a != b);
	}

	[Fact]
	public void ArithmeticWorksPerGoodAndTruncatesScaling()
	{
		Assert.True(Of(5, 3) + Of(1, 1) == Of(6, 4));
		Assert.True(Of(5, 3) - Of(1, 4) == Of(4, -1));
		// 5 * 0.5 = 2.5 becomes 2 and -2.5 becomes -2, so scaling truncates toward zero.
		Assert.True(Of(5, -5) * 0.5f == Of(2, -2));
		Assert.True(Of(2, 3) * Of(4, 3) == Of(8, 9));
	}

	[Fact]
	public void TextListsPositiveGoodsAndMarksWhatIsMissing()
	{
		Assert.Equal("", new ResourceAmount().ToString());
		// Wood -1 and wheat 0 are left out, so only goods above zero are listed.
		Assert.Equal("Stone: 2", Of(0, -1, 2).ToString());
		var cost = ResourceAmount.Make(FreeResourceType.Stone, 3);
		// Stock of 2 falls short of 3, so the stone is wrapped in red.
		Assert.Equal("<color=red>Stone: 3 </color>", cost.NeedCost(Of(0, 0, 2)));
		Assert.Equal("Stone: 3", cost.NeedCost(Of(0, 0, 3)));
	}
}
