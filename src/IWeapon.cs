public interface IWeapon
{
    void Setup();
    void HandleAttackInput(SpaceShip.AttackInput input);
}
