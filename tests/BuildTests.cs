using UnityEngine;
using Xunit;

public class BuildTests : EngineTest
{
    [Fact]
    public void RotatorSpinsItsObjectEachPhysicsStep()
    {
        var rotator = Make<Rotator>();
        rotator.RotationTo = new Vector3(0, 0, 2);
        rotator.Speed = 5;

        Engine.RunFor(0.2f);

        // 10 fixed steps of 0.02 s, 5 degrees each around the normalized z axis.
        Assert.Equal(50f, rotator.transform.eulerAngles.z, 2);
    }
}
