namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Relation in which the target is done together with the source. It is written as a plain
    /// "relation" element with type RelationContemporary.
    /// </summary>
    public class ContemporaryRelation : Relation
    {
        #region Constructors

        public ContemporaryRelation()
            : base()
        {
        }

        public ContemporaryRelation(string givenId)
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
            this.Type = GraphElementSpecification.RelationContemporary;
        }

        #endregion //Methods
    }
}
