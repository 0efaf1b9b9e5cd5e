namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // A form technique's state: while the Weapon machine holds one, the technique counts as active
    // and its cooldown starts when the state is left.
    public interface IFormTechnique { }

    // Rooted: no movement and no jumps, but the body still turns toward the aim.
    public interface IRooted { }
}
