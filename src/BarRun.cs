/// <summary>
/// Describes one run of same-colored pixels on a scan line by its start, width and color; SameRunAs
/// and Equals compare all three fields, and GetHashCode hashes those same three values, so equal
/// runs hash alike.
/// </summary>
internal struct BarRun
{
    //
    // Fields
    internal int startPosition;

    internal int width;

    internal bool isBlack;

    //
    // Constructors
    internal BarRun(int position, int width, bool isBlack)
    {
        this.startPosition = position;
        this.width = width;
        this.isBlack = isBlack;
    }

    //
    // Methods
    public bool SameRunAs(BarRun e)
    {
        return e.isBlack == this.isBlack && e.startPosition == this.startPosition && e.width == this.width;
    }

    public override bool Equals(object e)
    {
        return e is BarRun && this.SameRunAs((BarRun)e);
    }

    public override int GetHashCode()
    {
        return HashCombiner.HashTriple(this.isBlack, this.startPosition, this.width);
    }
}
