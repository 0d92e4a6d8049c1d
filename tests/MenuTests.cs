// The player's name, graphics settings, playing offline, money, and follow, rate, share.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void NameShowsAndIsLoadedAtNextStart()
    {
        World.Start();
        var screen = World.Do("InputField", "set NameField InputField.text Ann", "OnNameChange", "OnNamePress");
        Assert.Contains("  Menu\n    PlayerName: Ann\n", screen);
        Assert.DoesNotContain("NameWindow", screen);
        Assert.Contains("Button", screen);
        World.Start(keepSaved: true);
        Assert.Contains("PlayerName: Ann\n", World.Do());
    }

    [Fact]
    public void GraphicsSettingsApply()
    {
        World.Start();
        var screen = World.Do("OnSettings", "GOnAA", "set ShadowDistance Slider.value 40", "GOnShadowDistance",
            "set ViewDistance Slider.value 150", "GOnVis");
        Assert.Contains("  Settings\n    AntiAliasing: On\n", screen);
        Assert.Equal(2, QualitySettings.antiAliasing);
        Assert.Equal(150f, Main.vis);
        screen = World.Do("Back");
        Assert.Contains("  Menu\n", screen);
        Assert.DoesNotContain("Settings", screen);
        Assert.Equal(45f, QualitySettings.shadowDistance);
        screen = World.Do("OnSettings", "GOnReset");
        Assert.Contains("AntiAliasing: Off\n    ShadowQuality: Low\n    ShadowDistance = 0\n    ViewDistance = 100\n", screen);
        Assert.Equal(0, QualitySettings.antiAliasing);
        Assert.Equal(5f, QualitySettings.shadowDistance);
        Assert.Equal(100f, Main.vis);
    }

    [Fact]
    public void PlayOfflineSpawnsWithMoneyAndGodMode()
    {
        var main = World.Offline();
        var screen = World.Do();
        Assert.Contains("  GameInterface\n", screen);
        Assert.Contains(main.SpawnPoints, p => Vector3.Distance(p.position, Main.mPlayer.transform.position) < 1f);
        World.Run(1);
        Assert.InRange(Main.MoneyF, 1000f, 9000f);
        World.Run(3);
        Assert.Contains("Money: $10000\n", World.Do());
        Main.Hit(20);
        Assert.Equal(100f, Main.HP);
        World.Run(1.5f);
        Main.Hit(20);
        Assert.Equal(80f, Main.HP);

        // The next start the same day gives $5000 once.
        foreach (var money in new[] { "$15000", "$15000" })
        {
            World.Offline(keepSaved: true);
            World.Run(4);
            Assert.Contains("Money: " + money + "\n", World.Do());
        }
    }

    [Fact]
    public void MoneyIsAddedEvery120SecondsAndSaved()
    {
        World.Offline();
        World.Run(110);
        Assert.Contains("Money: $10000\n", World.Do());
        World.Run(15);
        var screen = World.Do();
        Assert.Contains("Money: $10600\n", screen);
        Assert.Contains("Main Camera: Counting", screen);
        World.Do("OpenShop", "OnShopBuy");
        Assert.Equal(8600, Main.Money);
        World.Start(keepSaved: true);
        Assert.Equal(8600, Main.Money);
    }

    [Fact]
    public void FollowRateAndShareOpenTheirPages()
    {
        World.Start();
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            World.Do("OnFollow", "OnRate", "OnShare");
            World.Run(0.1f);
        }
        finally
        {
            Console.SetOut(console);
        }
        var text = output.ToString();
        Assert.Contains("OpenURL: https://twitter.com/", text);
        Assert.Contains("OpenURL: market://details?id=", text);
        var png = Directory.GetFiles(Application.persistentDataPath, "Share.png", SearchOption.AllDirectories).Single();
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(png).Take(4));
        Assert.Contains("startActivity: setAction(ACTION_SEND); putExtra(EXTRA_STREAM, parse(file://" + png + "))", text);
        Assert.Contains("putExtra(EXTRA_TEXT, I am playing ", text);
    }

    [Fact]
    public void TypedNameIsCleanedAndCancelLeavesIt()
    {
        World.Start();
        var screen = World.Do("InputField", "set NameField InputField.text A:B;C\\DMomEmomFfuckGFuckHbitchIBitchJwhoreKWhoreLshitMShitN",
            "OnNameChange");
        Assert.Contains("PlayerName: ABCDEFGHIJKLMN\n", screen);
        Assert.Equal("ABCDEFGHIJKLMN", PlayerPrefs.GetString("PlayerName"));
        screen = World.Do("InputField", "set NameField InputField.text Zed", "CancelInput");
        Assert.Contains("  Menu\n    PlayerName: ABCDEFGHIJKLMN\n", screen);
        Assert.DoesNotContain("NameWindow", screen);
        Assert.Equal("ABCDEFGHIJKLMN", Main.PlayerName);
        Assert.Equal("ABCDEFGHIJKLMN", PlayerPrefs.GetString("PlayerName"));
    }

    [Fact]
    public void ShadowQualityCyclesAndSettingsLoadAtNextStart()
    {
        World.Start();
        var light = UnityEngine.Object.FindObjectOfType<Light>();
        World.Do("OnSettings");
        foreach (var (text, shadows, resolution) in new[] { ("Mid", LightShadows.Hard, ShadowResolution.Medium),
                     ("Off", LightShadows.None, ShadowResolution.Medium), ("Low", LightShadows.Hard, ShadowResolution.Low) })
        {
            Assert.Contains("ShadowQuality: " + text + "\n", World.Do("GOnShadowQuality"));
            Assert.Equal(shadows, light.shadows);
            Assert.Equal(resolution, QualitySettings.shadowResolution);
        }
        World.Do("GOnShadowQuality", "GOnShadowQuality", "GOnAA", "set ShadowDistance Slider.value 40", "GOnShadowDistance",
            "set ViewDistance Slider.value 150", "GOnVis", "Back");

        World.Start(keepSaved: true);
        light = UnityEngine.Object.FindObjectOfType<Light>();
        Assert.Equal(LightShadows.None, light.shadows);
        Assert.Equal(2, QualitySettings.antiAliasing);
        Assert.Equal(45f, QualitySettings.shadowDistance);
        Assert.Equal(150f, Main.vis);
        Assert.Contains("AntiAliasing: On\n    ShadowQuality: Off\n    ShadowDistance = 40\n    ViewDistance = 150\n", World.Do("OnSettings"));
        Assert.Contains("ShadowQuality: Low\n", World.Do("GOnShadowQuality"));
        Assert.Equal(ShadowResolution.Low, QualitySettings.shadowResolution);
    }
}
