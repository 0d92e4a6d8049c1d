// Walking, jumping and looking around; calling, entering, driving, riding and flying
// the vehicles, and a vehicle that falls below the world.
using System.Linq;
using UnityEngine;
using Xunit;

public class MovementTests
{
    static Main Play(int vehicle = 0)
    {
        var m = World.Offline();
        World.Run(0.1f);
        m.VehicleID = vehicle;
        return m;
    }

    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

    static float Turned(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

    [Fact]
    public void WalksJumpsAndLooksAround()
    {
        var m = Play();
        Transform p = Main.mPlayer.transform, cam = m.transform;
        Vector3 at = p.position, seen = cam.position;
        World.Do("stick 0 1");
        World.Run(1);
        Assert.True(p.position.z - at.z > 1.5f);
        Assert.True(cam.position.z - seen.z > 1.5f && Vector3.Distance(cam.position, p.position) < 2.5f);

        World.Do("stick 0 0", "look 90 0");
        World.Run(0.1f);
        var view = Flat(p.position - cam.position);
        Assert.True(Vector3.Angle(view, Vector3.forward) > 45f);
        at = p.position;
        World.Do("stick 0 1");
        World.Run(0.5f);
        Assert.True(Vector3.Angle(Flat(p.position - at), view) < 20f);
        Assert.True(Vector3.Angle(p.forward, view) < 20f);

        World.Do("stick 0 0");
        World.Run(1);
        float y = p.position.y;
        World.Do("Jump");
        World.Run(0.25f);
        Assert.True(p.position.y > y + 0.3f);
        World.Run(1.5f);
        Assert.Equal(y, p.position.y, 1);
    }

    [Fact]
    public void CarIsCalledDrivenFlippedAndLeft()
    {
        var m = Play();
        var p = Main.mPlayer.transform;
        p.position = new Vector3(0f, 1.2f, -20f);
        p.forward = Vector3.back;
        var screen = World.Do("Flip");
        Assert.Contains("    CarControls\n", screen);
        Assert.DoesNotContain("FootControls", screen);
        Assert.Contains("vehicle: Car0(Clone) at (0.0, 1.2, -20.0) (in it)", screen);
        var car = m.mCar.transform;
        Assert.Equal(car, m.mFollow.Target);
        Assert.Equal(2f, m.mFollow.MaxMaxDistance);

        World.Do("mInputY 1");
        World.Run(2);
        Assert.True(car.position.z < -23f);
        Assert.True(m.mCar.mCar.WheelStatus.All(w => w) && car.position.y + 0.15f > 1f);
        float yaw = car.eulerAngles.y;
        screen = World.Do("mInputX 1");
        Assert.Contains("Car0(Clone): Engine", screen);
        World.Run(1.5f);
        Assert.True(Turned(yaw, car.eulerAngles.y) > 45f);
        Assert.Contains(GameObject.Find("Skidmaker").GetComponent<MeshFilter>().mesh.vertices, v => v != Vector3.zero);

        World.Do("mInputX 0", "mInputY -1");
        World.Run(1.5f);
        car.rotation = Quaternion.Euler(0f, 90f, 180f);
        World.Do("Flip");
        Assert.Equal(1f, car.up.y, 3);

        screen = World.Do("EnterVehicle");
        Assert.Contains("    FootControls\n", screen);
        Assert.DoesNotContain("CarControls", screen);
        Assert.Equal(p, m.mFollow.Target);
        Assert.True(p.gameObject.activeSelf);

        // Called back to the player and dropped from 3 m, it lands hard: a crash and sparks.
        p.position = new Vector3(0f, 1.2f, 5f);
        World.Do("Flip");
        Assert.Equal(new Vector3(0f, 1.2f, 5f), car.position);
        car.position += Vector3.up * 3f;
        World.Do();
        World.Run(1);
        Assert.Contains("Car0(Clone): Crash", World.Do());
        Assert.NotNull(GameObject.Find("Spark(Clone)"));
    }

    [Fact]
    public void BikeCarriesItsRiderWithIkAndLeansIntoTurns()
    {
        var m = Play(9);
        var rider = Main.mPlayer;
        var screen = World.Do("Flip");
        var bike = m.mCar.mBike;
        Assert.Contains("    CarControls\n", screen);
        Assert.Equal(bike.transform, rider.transform.parent);
        Assert.Equal(bike.transform, m.mFollow.Target);

        World.Do("mInputY 1");
        World.Run(1.5f);
        Assert.True(Vector3.Distance(rider.animator.GetIKPosition(AvatarIKGoal.RightHand), bike.rHand.position) < 0.01f);
        Assert.Equal(1f, rider.animator.GetIKPositionWeight(AvatarIKGoal.LeftFoot));
        Assert.True(Vector3.Distance(rider.transform.position, bike.Seat.position) < 0.01f);
        Assert.True(m.mCar.mRigidbody.velocity.magnitude > 2f);

        float yaw = bike.transform.eulerAngles.y;
        World.Do("mInputX 1");
        World.Run(0.6f);
        Assert.True(Turned(0f, bike.transform.eulerAngles.z) < -10f);
        Assert.True(Turned(yaw, bike.transform.eulerAngles.y) > 10f);

        World.Do("EnterVehicle");
        World.Run(0.1f);
        Assert.Null(rider.transform.parent);
        Assert.Equal(0f, rider.animator.GetIKPositionWeight(AvatarIKGoal.RightHand));
    }

    [Fact]
    public void PlaneTakesOffOnItsThrottleAndRollsPitchesYaws()
    {
        var m = Play(11);
        Main.mPlayer.transform.forward = Vector3.back;
        var screen = World.Do("Flip");
        Assert.Contains("    PlaneControls\n", screen);
        Assert.Contains("    JoyStick\n", screen);
        Assert.DoesNotContain("CarControls", screen);
        Assert.Equal(3.58f, m.mFollow.MaxMaxDistance);
        var plane = m.mCar.transform;
        float ground = plane.position.y;

        World.Do("set Throttle Slider.value 0.9", "OnSlider");
        World.Run(4);
        Assert.True(plane.position.y > ground + 2f);
        World.Do("stick 0 -1");
        World.Run(0.5f);
        Assert.True(Turned(0f, plane.eulerAngles.x) < -5f);

        float yaw = plane.eulerAngles.y;
        World.Do("OnA true", "stick 1 0");
        World.Run(1);
        Assert.True(Turned(yaw, plane.eulerAngles.y) > 8f);
        Assert.True(Turned(0f, plane.eulerAngles.z) > -5f);
        World.Do("OnA false");
        World.Run(1);
        Assert.True(Turned(0f, plane.eulerAngles.z) < -15f);

        World.Do("set Throttle Slider.value 0.1", "OnSlider");
        Assert.Equal(-1f, m.mCar.mPlane.InputAxis.y);
        Assert.Contains("Throttle = 0.279\n", World.Do("SliderDisabled"));
        Assert.Equal(0f, m.mCar.mPlane.InputAxis.y);

        plane.position = new Vector3(500, 50, 0);
        World.Run(0.04f);
        Assert.False(m.mCar.mPlane.Grounded);
    }

    [Fact]
    public void VehicleBelowTheWorldRespawnsTheRider()
    {
        var m = Play(9);
        World.Do("Flip");
        var bike = m.mCar;
        bike.transform.position = new Vector3(250f, 3f, 0f);
        World.Run(2);
        var screen = World.Do();
        Assert.True(bike == null);
        Assert.False(m.inCar);
        var p = Main.mPlayer.transform;
        Assert.Null(p.parent);
        Assert.Contains(m.SpawnPoints, s => Vector3.Distance(s.position, p.position) < 0.5f);
        Assert.Contains("    FootControls\n", screen);
        Assert.Contains("(in it)", World.Do("Flip"));
    }
}
