/// <summary>
/// Three tiers numbered in order: Low 0, Medium 1, High 2.
/// </summary>
public enum eGeneration {
    Low, Medium, High
}
