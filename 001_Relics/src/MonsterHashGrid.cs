/*
 * Keeps a spatial hash of the monsters in range, rebuilt every physics step, for neighbor queries.
 * Cells are cellSize squares keyed by floored coordinates. Each query scans the cells covering the
 * radius, then applies an exact distance test. Between rebuilds, monsters are bucketed by their
 * position at the last rebuild, but the distance tests read their current positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterHashGrid : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last grid to awaken becomes the instance.
    /// </summary>
    public static MonsterHashGrid instance;
    public float cellSize = 1f; 

    Dictionary<Vector2Int, List<Monster>> grid
        = new Dictionary<Vector2Int, List<Monster>>();

    public List<Monster> monsters = new List<Monster>();
    public int frameIndex;
    void Awake()
    {
        instance = this;
    }

    void LateUpdate()
    {

    }

    void FixedUpdate()
    {
        RebuildGrid();
    }

    void RebuildGrid()
    {
        grid.Clear();
        // Replaced by the returned list on every rebuild.
        monsters = MonsterManager.instance.GetMonstersInRange();
        foreach (var m in monsters)
        {
            if (m == null) continue;
            Vector2 pos = m.transform.position;

            Vector2Int cell = WorldToCell(pos);

            if (!grid.TryGetValue(cell, out var list))
            {
                list = new List<Monster>();
                grid[cell] = list;
            }
            list.Add(m);
        }
    }

    public Vector2Int WorldToCell(Vector2 worldPos)
    {
        // Flooring sends negatives down: x = −0.5 falls in cell −1, not 0.
        int x = Mathf.FloorToInt(worldPos.x / cellSize);
        int y = Mathf.FloorToInt(worldPos.y / cellSize);

        return new Vector2Int(x, y);
    }

    public void GetFlightNeighbors( Monster self, float radius, List<Monster> result )
    {
        result.Clear();

        Vector2 pos = self.transform.position;
        Vector2Int center = WorldToCell( pos );

        // With radius 2.5 and cellSize 1, cellRadius is 3, so 7×7 = 49 cells are scanned.
        int cellRadius = Mathf.CeilToInt( radius / cellSize );
        int width = cellRadius * 2 + 1;
        int total = width * width;
        // The seed changes per monster and every 1/8 s. It rotates the starting cell and list
        // index, which spreads out which neighbors are seen when the caps below cut the scan
        // short.
        uint seed = (uint)(self.GetInstanceID() + Mathf.FloorToInt( Time.fixedTime * 8f ));
        int examined = 0;

        for ( int i = 0; i < total; i++ )
        {
            // Visits every cell once, starting at a seed-chosen offset and wrapping around.
            int linear = ( i + (int)( seed % total ) ) % total;
            Vector2Int cell = center + new Vector2Int( linear % width - cellRadius, linear / width - cellRadius );
            if ( !grid.TryGetValue( cell, out var list ) || list.Count == 0 )
                continue;

            int start = (int)( seed % (uint)list.Count );
            for ( int j = 0; j < list.Count; j++ )
            {
                // Stops after 96 examined monsters or 24 results, whichever comes first.
                if ( examined >= 96 || result.Count >= 24 )
                    return;

                var target = list[( start + j ) % list.Count];
                examined++;

                if ( !target || target == self || target.dead || !target.isActiveAndEnabled )
                    continue;

                if ( target.thisMonsterType != Monster.MonsterType.Flying )
                    continue;

                // Only flying monsters inside the circle, border included, are returned.
                if ( ( (Vector2)target.transform.position - pos ).sqrMagnitude <= radius * radius )
                    result.Add( target );
            }
        }
    }

    public void GetNeighbors( Monster self, float radius, List<Monster> result )
    {
        result.Clear();

        if ( self == null ) return;

        Vector2 pos = self.transform.position;
        Vector2Int center = WorldToCell( pos );

        // Scans a square of cells and keeps monsters within the radius whatever their type or
        // state.
        int cellRadius = Mathf.CeilToInt( radius / cellSize );

        for ( int dx = -cellRadius; dx <= cellRadius; dx++ )
        {
            for ( int dy = -cellRadius; dy <= cellRadius; dy++ )
            {
                Vector2Int cell = new Vector2Int( center.x + dx, center.y + dy );

                if ( grid.TryGetValue( cell, out var list ) )
                {
                    foreach ( var t in list )
                    {
                        if ( t == null || t == self )
                            continue;

                        float sqr = ( (Vector2)t.transform.position - pos ).sqrMagnitude;
                        if ( sqr <= radius * radius )
                            result.Add( t );
                    }
                }
            }
        }
    }

    public List<Monster> GetMonstersInCircle(Vector3 pos, float radius)
    {
        var list = new List<Monster>();

        float r2 = radius * radius;

        // 圈覆盖的格子范围（+2 是安全缓冲）
        int minX = Mathf.FloorToInt(pos.x - radius) - 2;
        int maxX = Mathf.FloorToInt(pos.x + radius) + 2;
        int minY = Mathf.FloorToInt(pos.y - radius) - 2;
        int maxY = Mathf.FloorToInt(pos.y + radius) + 2;

        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                Vector2Int cell = new Vector2Int(x, y);

                if (!grid.TryGetValue(cell, out var monsters)) continue;

                foreach (var m in monsters)
                {
                    if (!m) continue;
                    // Tests in the XY plane only. A monster exactly on the radius is left out
                    // here, while GetNeighbors includes it.
                    if (((Vector2)(m.transform.position - pos))
                        .SqrMagnitude() < r2)
                    {
                        list.Add(m);
                    }
                }
            }
        }

        // A new list is built on each call.
        return list;
    }
}
