/*
 * Level 1 UI controller; Awake only defers to the base class.
 */
namespace Level1
{
    public class GameUIController : BaseGameUIController
    {
        #region Unity lifecycle

        protected override void Awake()
        {
            base.Awake();    
        }

        #endregion
    }
}
