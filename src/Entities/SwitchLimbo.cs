using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.limboObjects.Entities
{
    /// <summary>
    /// Shell-game zone: entities overlapping the hitbox are recorded, one is highlighted, then
    /// their positions are permuted and animated repeatedly.
    /// </summary>
    [Tracked(false)]
    [CustomEntity("limboObjects/SwitchLimbo")]
    public class SwitchLimbo : Entity
    {
        // Informações da Zona (Caixa de Colisão)
        public int ZoneWidth { get; private set; }
        public int ZoneHeight { get; private set; }
        
        // Configurações do Embaralhamento
        public ShuffleAlgorithm Algorithm { get; private set; }
        public EasingType EasingType { get; private set; }
        /// <summary>
        /// Entries are matched against the full runtime type name, e.g. "Celeste.Strawberry", not
        /// the map's entity id; values are trimmed and empty entries dropped.
        /// </summary>
        public HashSet<string> WhiteListIds { get; private set; }
        public HashSet<string> BlackListIds { get; private set; }
        
        // Configurações do Minigame
        public int CorrectIndex { get; private set; }
        public float HighlightDuration { get; private set; }
        public int ShuffleCount { get; private set; }
        public float PreStartDelay { get; private set; }
        public float ShuffleDelay { get; private set; }
        public float MoveDelay { get; private set; }
        
        // Flags
        public string StartFlag { get; private set; }
        public string StopFlag { get; private set; }
        public string CompletedFlag { get; private set; }
        public string OnEachShuffleFlag { get; private set; }
        
        // Controle
        public bool AutoStart { get; private set; }
        
        // Lista de entidades rastreadas na zona
        private List<Entity> trackedEntities;
        /// <summary>
        /// originalPositions, targetPositions and currentStartPositions stay index-aligned with
        /// trackedEntities; removing from one list requires removing from the others.
        /// </summary>
        private List<Vector2> originalPositions;
        private List<Vector2> targetPositions;
        private List<Vector2> currentStartPositions;
        
        // Estado do Minigame
        private bool isActive;
        private bool isShuffling;
        private float shuffleTimer;
        private float delayTimer;
        private bool awaitingDelay;
        private bool awaitingHighlight;
        private int currentShuffleCount;
        
        // Destaque do index correto
        private Entity highlightedEntity;
        private float highlightTimer;
        private float highlightPulseTimer;
        private bool hasHighlighted;

        public SwitchLimbo(EntityData data, Vector2 offset) 
            : base(data.Position + offset)
        {
            // Dimensões da zona
            ZoneWidth = data.Width;
            ZoneHeight = data.Height;
            
            // Configurações de embaralhamento
            Algorithm = data.Enum<ShuffleAlgorithm>("algorithm", ShuffleAlgorithm.Chaos);
            EasingType = data.Enum<EasingType>("easingType", EasingType.Linear);
            // An empty attribute gives an empty set, which means no whitelist filtering at all.
            WhiteListIds = new HashSet<string>(data.Attr("whiteListIds", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
            BlackListIds = new HashSet<string>(data.Attr("blackListIds", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
            
            // Configurações do minigame
            CorrectIndex = data.Int("correctIndex", 0);
            HighlightDuration = data.Float("highlightDuration", 2f);
            // Zero means shuffle with no limit; the sequence only ends through StopFlag.
            ShuffleCount = data.Int("shuffleCount", 3);
            PreStartDelay = data.Float("preStartDelay", 1f);
            ShuffleDelay = data.Float("shuffleDelay", 0.5f);
            MoveDelay = data.Float("moveDelay", 0.3f);
            
            // Flags
            StartFlag = data.Attr("startFlag", "");
            StopFlag = data.Attr("stopFlag", "");
            CompletedFlag = data.Attr("completedFlag", "");
            OnEachShuffleFlag = data.Attr("onEachShuffleFlag", "");
            
            // Controle
            AutoStart = data.Bool("autoStart", true);
            
            // Inicializar listas
            trackedEntities = new List<Entity>();
            originalPositions = new List<Vector2>();
            targetPositions = new List<Vector2>();
            currentStartPositions = new List<Vector2>();
            
            // Colisor que delimita a área
            Collider = new Hitbox(ZoneWidth, ZoneHeight);
            
            // Renderiza à frente dos objetos (depth menor = mais à frente)
            Depth = -1000000;
        }

        /// <summary>
        /// Refreshing again here catches entities that were added to the scene after this one.
        /// </summary>
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            RefreshTrackedEntities();
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            RefreshTrackedEntities();
            
            // Renderiza a borda apenas quando no editor
            if (scene is Level level && IsInEditor(level))
            {
                scene.Add(new SwitchLimboRenderer(this));
            }
            
            // With a StartFlag set, AutoStart is ignored and the sequence waits for the flag.
            if (AutoStart && string.IsNullOrEmpty(StartFlag))
            {
                isActive = true;
                awaitingDelay = true;
                delayTimer = PreStartDelay;
            }
        }

        /// <summary>
        /// Verifica se o level atual é um editor (levels lvl_editor-* do level set Celeste)
        /// </summary>
        private bool IsInEditor(Level level)
        {
            // Both the renderer and the editor check depend on this; any other level set or room
            // name counts as gameplay.
            return level.Session.Area.GetLevelSet() == "Celeste" && level.Session.Level.StartsWith("lvl_editor-");
        }

        public override void Update()
        {
            base.Update();
            
            // Runs before the isActive check so a start or stop flag is read even while the
            // sequence is idle.
            UpdateFlagSystem();
            
            if (!isActive) return;
            
            // Phases run in order: delay, highlight, shuffle animation, then back to delay between
            // shuffles.
            if (awaitingDelay)
            {
                delayTimer -= Engine.DeltaTime;
                if (delayTimer <= 0f)
                {
                    awaitingDelay = false;
                    
                    // Destaca o index correto antes do shuffle (apenas se ainda não destacou)
                    awaitingHighlight = true;
                    // Only the first pass highlights; hasHighlighted is set when that highlight
                    // ends, so later delays skip straight to shuffling with highlightTimer already
                    // at or below zero.
                    HighlightCorrectIndex();
                }
            }
            else if (awaitingHighlight)
            {
                highlightTimer -= Engine.DeltaTime;
                if (highlightTimer <= 0f)
                {
                    awaitingHighlight = false;
                    highlightedEntity = null;
                    hasHighlighted = true;
                    StartShuffling();
                }
            }
            else if (isShuffling)
            {
                UpdateShuffleAnimation();
            }
            
            // Atualiza pulsação do highlight
            if (highlightedEntity != null && highlightTimer > 0f)
            {
                highlightPulseTimer += Engine.DeltaTime;
            }
        }
        
        public override void Render()
        {
            base.Render();
            
            // Desenha uma borda em torno da entidade destacada
            if (highlightedEntity != null && highlightTimer > 0f)
            {
                // Efeito de pulsação (0.5 a 1.0 de brilho)
                float pulse = 0.5f + 0.5f * (float)Math.Sin(highlightPulseTimer * 8f);
                
                // Desvanece o highlight ao longo do tempo
                float alpha = Math.Min(highlightTimer / HighlightDuration, 1f);
                
                // Cor verde brilhante (Lime)
                Color borderColor = Color.Lerp(Color.Lime * 0.3f, Color.Lime, pulse) * alpha;
                
                // Calcula bounds da entidade
                Rectangle bounds = GetEntityWorldBounds(highlightedEntity);
                
                // Desenha três camadas de borda para efeito mais brilhante
                for (int i = 0; i < 3; i++) {
                    // Each layer grows 1px outward and loses 20% opacity: layer 0 at 100%, 1 at
                    // 80%, 2 at 60%.
                    Draw.HollowRect(
                        new Rectangle(bounds.X - i, bounds.Y - i, bounds.Width + i * 2, bounds.Height + i * 2),
                        borderColor * (1f - i * 0.2f)
                    );
                }
                
                // Preenchimento semi-transparente verde interno
                Draw.Rect(bounds, borderColor * 0.05f);
            }
        }
        
        /// <summary>
        /// Rounds outward so sub-pixel colliders are fully covered, with at least a 1x1 rectangle.
        /// </summary>
        private Rectangle GetEntityWorldBounds(Entity entity)
        {
            if (entity.Collider != null)
            {
                Vector2 worldPos = entity.Position + entity.Collider.Position;
                int width = (int)Math.Ceiling(entity.Collider.Width);
                int height = (int)Math.Ceiling(entity.Collider.Height);
                return new Rectangle(
                    (int)Math.Floor(worldPos.X),
                    (int)Math.Floor(worldPos.Y),
                    Math.Max(1, width),
                    Math.Max(1, height)
                );
            }
            
            // Fallback se não tiver collider
            return new Rectangle((int)entity.X, (int)entity.Y, 1, 1);
        }
        
        private void UpdateFlagSystem()
        {
            if (!(Scene is Level level)) return;
            
            // Fires only while inactive, so a flag left on restarts the whole sequence, highlight
            // included, after each completion.
            if (!string.IsNullOrEmpty(StartFlag) && level.Session.GetFlag(StartFlag) && !isActive)
            {
                isActive = true;
                RefreshTrackedEntities();
                awaitingDelay = true;
                delayTimer = PreStartDelay;
                currentShuffleCount = 0;
                hasHighlighted = false;
            }
            
            if (!string.IsNullOrEmpty(StopFlag) && level.Session.GetFlag(StopFlag) && isActive)
            {
                StopShuffle();
            }
        }

        /// <summary>
        /// Rebuilds the lists from the entities' current positions, so after a shuffle the new
        /// slots become the positions for the next shuffle.
        /// </summary>
        private void RefreshTrackedEntities()
        {
            // Limpa as listas
            trackedEntities.Clear();
            originalPositions.Clear();
            
            // Busca todas as entidades na scene
            foreach (Entity entity in Scene.Entities)
            {
                // Ignora esta própria entidade
                if (entity == this) continue;
                
                // Verifica se está dentro da zona
                if (!IsEntityInZone(entity)) continue;
                
                // Verifica whitelist/blacklist
                if (!ShouldTrackEntity(entity)) continue;
                
                // Verifica se a entidade ainda está na scene
                if (entity.Scene == null) continue;
                
                trackedEntities.Add(entity);
                originalPositions.Add(entity.Position);
            }
            
            // Ordena por posição Y e X para um embaralhamento mais consistente
            var sortedList = trackedEntities
                .Zip(originalPositions, (e, p) => new { Entity = e, Position = p })
                .OrderBy(x => x.Position.Y)
                .ThenBy(x => x.Position.X)
                .ToList();
            
            trackedEntities = sortedList.Select(x => x.Entity).ToList();
            originalPositions = sortedList.Select(x => x.Position).ToList();
            
            // Reset targets
            targetPositions = new List<Vector2>(originalPositions);
            currentStartPositions = new List<Vector2>(originalPositions);
        }
        
        private bool IsEntityInZone(Entity entity)
        {
            // Entities without a collider can never be tracked.
            if (entity.Collider == null) return false;
            
            // Verifica se a colisão da entidade intersecta com a zona
            return entity.Collider.Collide(Collider);
        }
        
        private bool ShouldTrackEntity(Entity entity)
        {
            string entityTypeName = entity.GetType().FullName;
            
            // Blacklist tem prioridade máxima
            if (BlackListIds.Count > 0 && BlackListIds.Contains(entityTypeName))
                return false;
            
            // Se tem whitelist, verifica se está nela
            if (WhiteListIds.Count > 0 && !WhiteListIds.Contains(entityTypeName))
                return false;
            
            return true;
        }

        private void StartShuffling()
        {
            // With fewer than two entities nothing can move, so the sequence ends right away and
            // still sets CompletedFlag.
            if (trackedEntities.Count < 2)
            {
                // Não há entidades suficientes para embaralhar
                CompleteSequence();
                return;
            }
            
            isShuffling = true;
            StartNextShuffle();
        }

        private void StartNextShuffle()
        {
            // Guards the case where tracked entities were removed during the animation.
            if (trackedEntities.Count < 2) return;
            
            // Reseta posições atuais como start
            currentStartPositions = new List<Vector2>();
            foreach (var entity in trackedEntities)
            {
                currentStartPositions.Add(entity.Position);
            }
            
            // Gera novas posições alvo baseadas no algoritmo
            PerformShuffle();
            
            // Reseta o timer de movimento
            shuffleTimer = 0f;
        }

        private void PerformShuffle()
        {
            // Cria uma cópia das posições atuais para embaralhar
            var positionsToShuffle = new List<Vector2>(currentStartPositions);
            
            switch (Algorithm)
            {
                case ShuffleAlgorithm.Chaos:
                    ShuffleChaos(positionsToShuffle);
                    break;
                    
                case ShuffleAlgorithm.Pairs:
                    ShufflePairs(positionsToShuffle);
                    break;
                    
                case ShuffleAlgorithm.Limbo:
                    ShuffleLimbo(positionsToShuffle);
                    break;
            }
            
            targetPositions = positionsToShuffle;
        }

        private void ShuffleChaos(List<Vector2> positions)
        {
            // Fisher-Yates shuffle clássico
            for (int i = positions.Count - 1; i > 0; i--)
            {
                // j is picked in 0..i inclusive, so an element may stay in place; a shuffle can
                // leave every entity where it was.
                int j = random.Next(i + 1);
                Vector2 temp = positions[i];
                positions[i] = positions[j];
                positions[j] = temp;
            }
        }

        private void ShufflePairs(List<Vector2> positions)
        {
            // Pares: (0,1), (2,3), (4,5), (6,7), ...
            
            // Se tiver menos de 2 entidades, não faz nada
            if (positions.Count < 2) return;
            
            // Only fixed pairs (0,1), (2,3)... swap; with an odd count the last index is never
            // reached.
            for (int i = 0; i < positions.Count - 1; i += 2)
            {
                // Chance de 50% de trocar cada par
                if (random.Next(2) == 0)
                {
                    Vector2 temp = positions[i];
                    positions[i] = positions[i + 1];
                    positions[i + 1] = temp;
                }
            }
            // Se for número ímpar, a última entidade fica parada
        }

        /// <summary>
        /// Patterns assume exactly eight slots in sorted order; any other count falls back to
        /// Chaos.
        /// </summary>
        private void ShuffleLimbo(List<Vector2> positions)
        {
            // Padrões feitos manualmente para grids de 8 posições
            // Cada padrão é uma permutação diferente das posições
            
            if (positions.Count != 8)
            {
                // Se não tiver 8 posições, usa chaos como fallback
                ShuffleChaos(positions);
                return;
            }
            
            // Escolhe um padrão aleatório
            int[] selectedPattern = LimboPatterns[random.Next(LimboPatterns.Length)];
            
            // Aplica o padrão selecionado
            var tempPositions = new Vector2[8];
            // Uses a temporary array because writing in place would read slots already
            // overwritten.
            for (int i = 0; i < 8; i++)
            {
                tempPositions[i] = positions[selectedPattern[i]];
            }
            
            // Atualiza as posições
            for (int i = 0; i < 8; i++)
            {
                positions[i] = tempPositions[i];
            }
        }

        private void UpdateShuffleAnimation()
        {
            shuffleTimer += Engine.DeltaTime;
            // Progress is clamped to 1; a MoveDelay of zero gives infinity, then 1, so the move
            // completes in one frame.
            float progress = Math.Min(shuffleTimer / MoveDelay, 1f);
            
            // Aplica easing
            float easedProgress = ApplyEasing(progress, EasingType);
            
            // Atualiza posições dos tracked entities
            for (int i = trackedEntities.Count - 1; i >= 0; i--)
            {
                // Verifica se a entidade ainda existe
                if (trackedEntities[i] == null || trackedEntities[i].Scene == null)
                {
                    // Remove da lista se não existe mais
                    trackedEntities.RemoveAt(i);
                    currentStartPositions.RemoveAt(i);
                    targetPositions.RemoveAt(i);
                    continue;
                }
                
                trackedEntities[i].Position = Vector2.Lerp(
                    currentStartPositions[i],
                    targetPositions[i],
                    easedProgress
                );
            }
            
            // Se completou a animação
            if (progress >= 1f)
            {
                // Atualiza as listas com o estado atual após o shuffle
                RefreshTrackedEntities();
                currentShuffleCount++;
                
                // Seta flag de shuffle completado
                if (!string.IsNullOrEmpty(OnEachShuffleFlag))
                {
                    (Scene as Level)?.Session.SetFlag(OnEachShuffleFlag, true);
                }
                
                // Verifica se tem shuffles restantes
                if (ShuffleCount == 0 || currentShuffleCount < ShuffleCount)
                {
                    // Próximo shuffle após delay
                    awaitingDelay = true;
                    delayTimer = ShuffleDelay;
                }
                else
                {
                    // Sequência completa
                    CompleteSequence();
                }
            }
        }

        /// <summary>
        /// Unknown values fall back to linear; BackInOut and ElasticOut overshoot past 0 and 1, so
        /// entities briefly pass their targets.
        /// </summary>
        private float ApplyEasing(float t, EasingType type)
        {
            switch (type)
            {
                case EasingType.Linear:
                    return t;
                case EasingType.SineInOut:
                    return Ease.SineInOut(t);
                case EasingType.CubeInOut:
                    return Ease.CubeInOut(t);
                case EasingType.BackInOut:
                    return Ease.BackInOut(t);
                case EasingType.ElasticOut:
                    return Ease.ElasticOut(t);
                case EasingType.BounceOut:
                    return Ease.BounceOut(t);
                default:
                    return t;
            }
        }

        private void HighlightCorrectIndex()
        {
            // Destaca a entidade no CorrectIndex antes do shuffle
            if (!hasHighlighted && CorrectIndex >= 0 && CorrectIndex < trackedEntities.Count)
            {
                highlightedEntity = trackedEntities[CorrectIndex];
                highlightTimer = HighlightDuration;
                highlightPulseTimer = 0f;
            }
        }

        private void CompleteSequence()
        {
            isShuffling = false;
            isActive = false;
            awaitingDelay = false;
            awaitingHighlight = false;
            // Cleared so the next start through StartFlag highlights again.
            hasHighlighted = false;
            
            // Seta flag de completado
            if (!string.IsNullOrEmpty(CompletedFlag))
            {
                (Scene as Level)?.Session.SetFlag(CompletedFlag, true);
            }
        }

        /// <summary>
        /// Leaves entities wherever the current animation frame put them, drops any highlight, and
        /// sets no flag.
        /// </summary>
        private void StopShuffle()
        {
            isActive = false;
            isShuffling = false;
            awaitingDelay = false;
            awaitingHighlight = false;
            highlightedEntity = null;
        }
        
        // Padrões predefinidos, um é escolhido aleatoriamente a cada troca
        private static readonly int[][] LimboPatterns = new int[][]
        {
            // Padrão 1: FÁCIL - movimentos simples
            new int[] { 2, 0, 3, 1, 6, 4, 7, 5 },
            // Padrão 2: FÁCIL - movimentos simples
            new int[] { 1, 3, 0, 5, 2, 7, 4, 6 },
            // Padrão 3: MÉDIO - movimentos razoaveis
            new int[] { 2, 0, 4, 1, 6, 3, 7, 5 },
            // Padrão 4: DIFÍCIL - ordem invertida
            new int[] { 7, 6, 5, 4, 3, 2, 1, 0 },
            // Padrão 5: DIFICÍL - muitas trocas cruzadas
            new int[] { 2, 3, 0, 1, 6, 7, 4, 5 },
            // Padrão 6: DIFICÍL - rotação complexa
            new int[] { 5, 4, 7, 6, 1, 0, 3, 2 }
        };
        
        // Random estável para toda a classe
        private static readonly Random random = new Random();
    }
}
