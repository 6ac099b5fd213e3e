/*
 * Checks by reflection that AssetIconAttribute sits on the icon field of Item, Prop and Character
 * but not on Item's Name. It also checks that GameVars hashes text to 32 lowercase hex characters
 * and keeps its two cheat tiers apart: a new instance has neither tier, and enabling one tier
 * turns on only that one.
 */
using AssetIcons.Example;
using UnityEngine;
using Xunit;

public class AssetTests
{
    [Fact]
    public void AssetIcon_marks_the_icon_field_of_each_asset()
    {
        Assert.True(typeof(Item).GetField("Icon").IsDefined(typeof(AssetIconAttribute), false));
        Assert.True(typeof(Prop).GetField("icon").IsDefined(typeof(AssetIconAttribute), false));
        Assert.True(typeof(Character).GetField("icon").IsDefined(typeof(AssetIconAttribute), false));
        Assert.False(typeof(Item).GetField("Name").IsDefined(typeof(AssetIconAttribute), false));
    }

    [Fact]
    public void GameVars_hashes_to_32_lowercase_hex_and_each_marker_unlocks_only_its_tier()
    {
        var vars = ScriptableObject.CreateInstance<GameVars>();
        Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", vars.Md5Sum(""));
        Assert.False(vars.BasicCheats() || vars.MidCheats());
        vars.EnableBasicCheats();
        Assert.True(vars.BasicCheats());
        Assert.False(vars.MidCheats());

        // A second instance is used, so the mid tier is checked without the basic flag already
        // being set.
        var other = ScriptableObject.CreateInstance<GameVars>();
        other.EnableMidCheats();
        Assert.True(other.MidCheats());
        Assert.False(other.BasicCheats());
    }
}
