namespace Celeste.Mod.limboObjects.Entities
{
    // Algoritmos de embaralhamento disponíveis
    public enum ShuffleAlgorithm
    {
        /// <summary>
        /// Any arrangement, including none changed.
        /// </summary>
        Chaos,    // Completamente aleatório
        /// <summary>
        /// Only neighbours in sorted order swap, each pair with 50% chance.
        /// </summary>
        Pairs,    // Troca adjacente (duas por duas)
        /// <summary>
        /// Falls back to Chaos for any count other than eight.
        /// </summary>
        Limbo     // Padrões predefinidos para 8 posições
    }
    
    // Tipos de easing para interpolação suave
    public enum EasingType
    {
        Linear,
        SineInOut,
        CubeInOut,
        BackInOut,
        ElasticOut,
        BounceOut
    }
}
