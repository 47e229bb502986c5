/*
 * Checks the conversion, at a given time step, between a spring constant and damping coefficient
 * and the ERP and CFM values used by constraints, in both directions.
 */
using Xunit;

namespace Okay.Tests
{
    public class SpringAndDampingTests
    {
        [Fact]
        public void ErpAndCfmRoundTripToSpringAndDamping()
        {
            ODESpringAndDamping.ComputeERPAndCFM(1000, 100, out float erp, out float cfm, 0.02f, null);
            // With spring 1000, damping 100 and step 0.02, both expected values share the term
            // 0.02·1000+100 = 120, and CFM works out to 1/(120·0.02) ≈ 0.4167.
            Assert.Equal(1000f / (0.02f * 1000 + 100), erp, 4);
            Assert.Equal(1f / ((0.02f * 1000 + 100) * 0.02f), cfm, 4);
            ODESpringAndDamping.ComputeSpringAndDamping(erp, cfm, out float spring, out float damping, 0.02f);
            Assert.Equal(1000, spring, 1);
            Assert.Equal(100, damping, 1);
        }

        [Fact]
        public void WithoutSpringNorDampingTheConstraintOnlySoftens()
        {
            ODESpringAndDamping.ComputeERPAndCFM(0, 0, out float erp, out float cfm, 0.01f, null);
            // With neither spring nor damping, ERP is 0 and CFM is computed from DEFAULT_DAMPING
            // instead of dividing by zero.
            Assert.Equal(0, erp);
            Assert.Equal(1f / (ODESpringAndDamping.DEFAULT_DAMPING * 0.01f), cfm, 6);
            // Going back from ERP 1 and CFM 0 yields the default spring and damping.
            ODESpringAndDamping.ComputeSpringAndDamping(1, 0, out float spring, out float damping, 0.01f);
            Assert.Equal(ODESpringAndDamping.DEFAULT_SPRING, spring);
            Assert.Equal(ODESpringAndDamping.DEFAULT_DAMPING, damping);
        }
    }
}
