namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Relation in which the target and the source may be done in either order. It is written as a
    /// plain "relation" element with type RelationIndistinct.
    /// </summary>
    public class IndistinctRelation : Relation
    {
        #region Constructors

        public IndistinctRelation()
            : base()
        {
        }

        public IndistinctRelation(string givenId)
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
            this.Type = GraphElementSpecification.RelationIndistinct;
        }

        #endregion //Methods
    }
}
