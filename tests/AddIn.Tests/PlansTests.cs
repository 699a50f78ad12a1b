using Expiration;
using Xunit;

public class PlansTests
{
    [Fact]
    public void ResolvePlanInvertsGetModules()
    {
        foreach (var plan in LicensePlans.AllPlans)
            Assert.Equal(LicensePlans.Normalize(plan), LicensePlans.Normalize(LicensePlans.ResolvePlan(LicensePlans.GetModules(plan))));
    }
}
