/*
 * Checks the livery dictionary round trip, arithmetic on the two vector types, and
 * GarbageFreeStringBuilder.Format. Livery fills every field with a distinct number and can add two
 * decals, and Json includes fields so that two liveries can be compared whole.
 */
using System.Collections.Generic;
using System.Text.Json;
using MicroF1.GameData;
using StringExtensions;
using UnityEngine;
using Xunit;
using V2 = MicroF1.Shared.Utilities.Vector2;
using V3 = MicroF1.GameCore.Utilities.Vector3;

public class LiveryTests
{
    static DBTeamLiveryData Livery(bool decals)
    {
        DBTeamLiveryData livery = new DBTeamLiveryData
        {
            TeamLiveryDataID = 1, ColourSwatchID = 2, LiveryItemID = 3, LiveryColourOrder = 4,
            HelmetColourSwatchID = 5, HelmetLiveryItemID = 6, HelmetColourOrder = 7, TeamNameColourID = 8,
            TeamNameOutlineColourID = 9, PlayerNameColourID = 10, PlayerNameOutlineColourID = 11, CarNumberStyle = 12
        };
        if (decals)
        {
            livery.Decals = new Dictionary<byte, Decal>
            {
                { 4, new Decal { DecalItemID = 21, ColourSwatchID = 22, Position = 23 } },
                { 9, new Decal { DecalItemID = 31, ColourSwatchID = 32, Position = 33 } }
            };
        }
        return livery;
    }

    static string Json(DBTeamLiveryData livery)
    {
        return JsonSerializer.Serialize(livery, new JsonSerializerOptions { IncludeFields = true });
    }

    [Fact]
    public void LiveryRoundTrip()
    {
        Host.NewScene();
        DBTeamLiveryData livery = Livery(true);
        Dictionary<byte, object> hash = livery.ToDictionary();
        Assert.Equal(20, hash.Count);
        DBTeamLiveryData back = new DBTeamLiveryData();
        back.FromDictionary(hash);
        // Comparing the JSON checks that every field, decal keys 4 and 9 included, survives the
        // round trip.
        Assert.Equal(Json(livery), Json(back));

        DBTeamLiveryData plain = new DBTeamLiveryData();
        plain.FromDictionary(Livery(false).ToDictionary());
        // Without decals the livery reads back with Decals null, not an empty dictionary.
        Assert.Null(plain.Decals);
    }

    [Fact]
    public void VectorMaths()
    {
        Host.NewScene();
        V2 unit = new V2(3, 4).Normalize();
        // (3, 4) has length 5, so its unit vector is (0.6, 0.8).
        Assert.Equal(0.6f, unit.X, 5);
        Assert.Equal(0.8f, unit.Y, 5);
        V2 v2 = (new V2(1, 2) + new V2(3, 4) - new V2(1, 1)) * 2 / 4;
        // (1, 2) + (3, 4) - (1, 1) = (3, 5); times 2 gives (6, 10); divided by 4 gives (1.5, 2.5).
        Assert.Equal((1.5f, 2.5f), (v2.X, v2.Y));
        // 1 * 3 + 2 * 4 = 11.
        Assert.Equal(11f, new V2(1, 2).DotProduct(new V2(3, 4)));

        V3 v3 = (new V3(1, 2, 3) + new V3(4, 5, 6) - new V3(1, 1, 1)) * 3 / 6;
        // The sum is (4, 6, 8); times 3 and divided by 6 gives (2, 3, 4).
        Assert.Equal((2f, 3f, 4f), (v3.X, v3.Y, v3.Z));
        // 1 * 4 + 2 * 5 + 3 * 6 = 32.
        Assert.Equal(32f, new V3(1, 2, 3).DotProduct(new V3(4, 5, 6)));
        V3 unit3 = new V3(1, 2, 2).Normalize();
        // (1, 2, 2) has length 3, and after normalising its squared length is 1.
        Assert.Equal(1f, unit3.LengthSquared(), 5);
    }

    [Fact]
    public void FormatFillsArguments()
    {
        Host.NewScene();
        Assert.Equal("Lap 2 of 5", GarbageFreeStringBuilder.Format("Lap {0} of {1}", 2, 5));
        // Strings, ints, doubles and bools all fill their slots; True is written the way C# prints
        // a bool.
        Assert.Equal("a-3-1.5-True", GarbageFreeStringBuilder.Format("{0}-{1}-{2}-{3}", "a", 3, 1.5, true));
    }
}
