namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Relation in which the target comes after the source. It is written as a plain "relation"
    /// element with type RelationConsecutive.
    /// </summary>
    public class ConsecutiveRelation : Relation
    {
        #region Constructors

        public ConsecutiveRelation()
            : base()
        {
        }

        public ConsecutiveRelation(string givenId)
            : base(givenId)
        {
        }

        #endregion //Constructors

        #region Methods

        public override void Initialize()
        {
            base.Initialize();
            // The type tag is set after the base initialization so it is not overwritten by the
            // base default.
            this.Type = GraphElementSpecification.RelationConsecutive;
        }

        #endregion //Methods
    }
}
