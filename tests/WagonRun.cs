using System.Linq;
using UnityEngine;

/// <summary>The example's wagon run, for the wagon plug-ins' tests.</summary>
static class WagonRun
{
    /// <summary>
    /// The total mass of a wagon of four bodies with base mass 20 and a cargo of 100, first not attached,
    /// then pulled by the local player at the given Run level.
    /// </summary>
    public static (float loose, float pulled) Weigh(float runLevel)
    {
        Player player = GameContent.SpawnPlayer();
        player.GetSkills().SetLevel(Skills.SkillType.Run, runLevel);
        Vagon wagon = GameContent.MakeWagon(4, 20, 100);
        wagon.UpdateMass();
        float loose = Total(wagon);
        wagon.AttachTo(player);
        wagon.UpdateMass();
        return (loose, Total(wagon));
    }

    static float Total(Vagon wagon) => wagon.GetComponents<Rigidbody>().Sum(body => body.mass);
}
