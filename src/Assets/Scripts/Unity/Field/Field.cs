/*
 * Builds and queries a hexagonal battle grid whose rows alternate between columns-1 and columns
 * tiles, the shorter even rows shifted half a tile right. Init derives the shared geometry (start,
 * offset, cap height, slope) and must run before tiles are made, adopted or looked up; DoAwake
 * calls it and then instantiates tiles or adopts child tiles. Tiles sit in a sparse matrix in
 * diagonal coordinates, where x is the column within the row plus row/2. Point lookups turn world
 * positions into that index and index lookups turn it back, snapping to whole units with a depth
 * per row.
 */
using UnityEngine;
using System.Collections.Generic;
using RalteNex;

public class Field : SingletonBehaviour<Field>, IEnumerable<FieldTile>
{
    /// <summary>
    /// Ширина ячейки поля боя
    /// </summary>
    public float tileWidth;

    /// <summary>
    /// Высота ячейки поля боя
    /// </summary>
    public float tileHeight;

	/// <summary>
	/// Толщина боковой грани ячейки поля боя
	/// </summary>
	public float tileThickness;

    /// <summary>
    /// Количество клеток на левой и правой боковых сторонах поля
    /// </summary>
    public int rows;

    /// <summary>
    /// Число клеток во втором ряду
    /// </summary>
    public int columns;

    /// <summary>
    /// Horizontal distance between entry point and corresponding field side
    /// </summary>
    public float newFlyoutDistance;

    /// <summary>
    /// Vertical distance between entry point and corresponding field side.
    /// </summary>
    public float newFlyoutHeight;

    /// <summary>
    /// Step by Y-axis for field indicators (bottom to top).
    /// </summary>
    public float indicatorYStep;

    /// <summary>
    /// Заготовка для ячейки поля боя
    /// </summary>
    public GameObject tilePrototype;

    /// <summary>
    /// If true, then field will search for child field tiles. Otherwise it will instantiate its own.
    /// </summary>
    public bool pregenerated;

    /// <summary>
    /// Makes runtime calls to Init after the first do nothing; editor calls bypass it.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Centre of column 0 in an odd row, placed so the field is centred on the transform; row 0
    /// starts offset.x to its right.
    /// </summary>
    private Vector3 start;
    /// <summary>
    /// x is half a tile width; y is the step between rows, half of height plus thickness, because
    /// neighbouring rows overlap by their caps.
    /// </summary>
    private Vector2 offset;

    /// <summary>
    /// capHeight is the slanted cap above and below a tile's vertical sides, and projection its
    /// slope: width 100, height 80 and thickness 40 give offset (50, 60), cap 20 and slope 0.4.
    /// </summary>
    private float capHeight;
    private float projection;

    /// <summary>
    /// Длина прямой от точки (0, -толщина/2) до точки (0, толщина/2)
    /// </summary>
    private float verticalLength;

    /// <summary>
    /// Length of one slanted edge: sqrt((w/2)^2 + ((h-t)/2)^2).
    /// </summary>
    private float diagonalLength;

    /// <summary>
    /// Матрица тайлов поля боя
    /// </summary>
    public FieldTile[,] tiles { get; private set; }

    /// <summary>
    /// Ширина матрицы тайлов
    /// </summary>
    public int tilesWidth { get; private set; }

    /// <summary>
    /// Высота матрицы тайлов
    /// </summary>
    public int tilesHeight { get; private set; }

    protected override void DoAwake()
    {
        // Geometry comes first, since both tile paths index the matrix that Init sizes.
        Init(false);

        if (pregenerated)
        {
            AttachPregeneratedTiles();
        }
        else
        {
            GenerateTiles();
        }
    }
    
    /// <summary>
    /// With editor true the geometry is always recomputed; reallocating the matrix drops any tiles
    /// it held.
    /// </summary>
    public void Init(bool editor)
    {
        if (!editor)
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
        }

        // Row i adds i/2 to x, so columns 9 and rows 7 give a 12 by 7 matrix; cells outside each
        // row stay null.
        tilesWidth = columns + (rows - 1) / 2;
        tilesHeight = rows;

        tiles = new FieldTile[tilesWidth, tilesHeight];

        offset = new Vector2(0.5f * tileWidth, 0.5f * (tileHeight + tileThickness));
        capHeight = 0.5f * (tileHeight - tileThickness);
        projection = capHeight / offset.x;
        verticalLength = tileThickness;
        diagonalLength = 0.5f * Mathf.Sqrt((tileHeight - tileThickness) * (tileHeight - tileThickness) + tileWidth * tileWidth);
        
        Vector3 trans = transform.position;
        // Rows span offset.y*(rows-1); half of that below the transform puts row 0 at the bottom.
        start = new Vector3(trans.x - offset.x * (columns - 1), trans.y - 0.5f * offset.y * (rows - 1), trans.z);
    }

    /// <summary>
    /// Fills rows bottom to top: even rows get columns-1 tiles shifted half a tile right, odd rows
    /// get columns tiles. Each tile gets its row and diagonal column, goes into the matrix and is
    /// parented under the field.
    /// </summary>
    public void GenerateTiles()
    {
        float y = start.y;

        for (int i = 0; i < rows; i++)
        {
            int num = columns;
            float x = start.x;
            if (i % 2 == 0)
            {
                --num;
                x += offset.x;
            }

            for (int j = 0; j < num; j++)
            {
                GameObject tile = Instantiate(tilePrototype, new Vector3(x, y, start.z), Quaternion.identity) as GameObject;
                tile.transform.parent = transform;

                FieldTile ft = tile.GetComponent<FieldTile>();
                ft.tileY = i;
                // Row 4, column 0 lands at diagonal x 2.
                ft.tileX = j + i / 2;
                tiles[ft.tileX, ft.tileY] = ft;
				ft.field = this;

                x += tileWidth;
            }

            y += offset.y;
        }
    }

    /// <summary>
    /// Snaps every CreatureStack in the scene to the tile under it. A stack with no player, off
    /// every tile, or refused by IsFreeFor is destroyed instead.
    /// </summary>
    public void AssignStacks()
    {
        CreatureStack[] stacks = (CreatureStack[])FindObjectsOfType(typeof(CreatureStack));

        foreach (CreatureStack stack in stacks)
        {
            if (stack.player == null)
            {
                Destroy(stack.gameObject);
                continue;
            }
            
            Vector3 trans = stack.transform.position;
            IntVector2 index = GetTileIndexAtPosition(new Vector2(trans.x, trans.y));
            FieldTile tile = GetTileAtIndex(index.x, index.y);

            if (tile == null || !tile.IsFreeFor(stack))
            {
                Destroy(stack.gameObject);
                continue;
            }

            AssignStackToTile(stack, tile);
        }
    }

    /// <summary>
    /// Puts the stack at the tile centre, z 45, whole-unit x and y, with creature depth taken from
    /// the row; the stack is left holding only this tile.
    /// </summary>
    public void AssignStackToTile(CreatureStack stack, FieldTile tile)
    {
        Vector3 position = tile.transform.position;

        position.z = 45.0f;
        position.x = Mathf.Round(position.x);
        position.y = Mathf.Round(position.y);

        stack.transform.position = position;
        stack.creature.SetZ(GetZForY(position.y), false);

        tile.creature = stack;

        stack.tiles.Clear();
        stack.tiles.Add(tile);
    }

    public void AssignPlaceables(Transform container)
    {
        Placeable[] placeables = container.GetComponentsInChildren<Placeable>();
        
        if (placeables.Length == 0)
        {
            return;
        }

        // One list is reused and cleared per placeable, because FillOccupiedTiles appends to it.
        List<IntVector2> offsetsCache = new List<IntVector2>(2);

        foreach (Placeable placeable in placeables)
        {
            offsetsCache.Clear();
            AssignPlaceable(placeable, GetTileAtPosition(placeable.transform.position), offsetsCache);
        }
    }

    public void AssignPlaceable(Placeable placeable, FieldTile tile)
    {
        AssignPlaceable(placeable, tile, new List<IntVector2>(2));
    }

    /// <summary>
    /// A null tile leaves the placeable as it is. Otherwise it moves to the tile's position, 0.5
    /// further along z, and attaches to every tile its offsets reach; offsets landing outside the
    /// matrix or on empty cells are skipped.
    /// </summary>
    private void AssignPlaceable(Placeable placeable, FieldTile tile, List<IntVector2> offsetsCache)
    {
        if (tile == null)
        {
            return;
        }

        // Position comes from the tile's own field, while attached tiles are looked up in this
        // one.
        placeable.transform.position = tile.field.GetPositionAtIndex(tile.tileX, tile.tileY);
        Vector3 pos = placeable.transform.position;
        pos.z += 0.5f;
        placeable.transform.position = pos;
        
        placeable.FillOccupiedTiles(offsetsCache);

        // Offsets add in diagonal coordinates: anchor (4, 2) with offset (1, 0) reaches (5, 2).
        IntVector2 index = tile.index;

        for (int i = 0; i < offsetsCache.Count; i++)
        {
            FieldTile attached = GetTileAtIndex(index + offsetsCache[i]);

            if (attached == null)
            {
                continue;
            }

            attached.AttachPlaceable(placeable);
        }
    }

    /// <summary>
    /// Adopts child FieldTiles using the tileX and tileY they already carry; needs Init to have
    /// sized the matrix.
    /// </summary>
    public void AttachPregeneratedTiles()
    {
        FieldTile[] tiles = GetComponentsInChildren<FieldTile>();

        foreach (FieldTile tile in tiles)
        {
            if (tile.tileY < 0 || tile.tileY >= tilesHeight || tile.tileX < 0 || tile.tileX >= tilesWidth)
            {
                Destroy(tile.gameObject);
                continue;
            }

            // When two children claim one cell, the first in GetComponentsInChildren order stays
            // and later ones are destroyed.
            if (this.tiles[tile.tileX, tile.tileY] != null)
            {
                Destroy(tile.gameObject);
                continue;
            }

            this.tiles[tile.tileX, tile.tileY] = tile;
            tile.field = this;
        }
    }
    
    /// <summary>
    /// Depth is 120 on the top row and drops 10 per row below: with rows 7, row 0 gets 60. Heights
    /// between rows give values in between.
    /// </summary>
    public float GetZForY(float y)
    {
        return 120 - 10 * (rows - 1 - (y - start.y) / offset.y);
    }

    /// <summary>
    /// Получает ссылку на ячейку, которая находится в данной точки поля боя
    /// </summary>
    public FieldTile GetTileAtPosition(Vector2 pos)
    {
        IntVector2 p = GetTileIndexAtPosition(pos);
        return GetTileAtIndex(p.x, p.y);
    }

    public FieldTile GetTileAtIndex(IntVector2 p)
    {
        return GetTileAtIndex(p.x, p.y);
    }

    public FieldTile GetTileAtIndex(int x, int y)
    {
        // Outside the matrix gives null; inside it a cell may still be null.
        if (x < 0 || x >= tilesWidth || y < 0 || y >= tilesHeight)
        {
            return null;
        }

        return tiles[x, y];
    }

    public Vector3 GetPositionAtIndex(IntVector2 p)
    {
        return GetPositionAtIndex(p.x, p.y);
    }

    /// <summary>
    /// Reverses the diagonal index and shifts even rows half a tile, as GenerateTiles does; z is
    /// taken before x and y are rounded. (5, 3) is row 3, column 4.
    /// </summary>
    public Vector3 GetPositionAtIndex(int x, int y)
    {
        IntVector2 index = ConvertFromDiagonal(x, y);
        Vector3 pos = new Vector3(start.x + tileWidth * index.x, start.y + offset.y * index.y);

        if (index.y % 2 == 0)
        {
            pos.x += offset.x;
        }
        
        pos.z = GetZForY(pos.y);
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);

        return pos;
    }

    /// <summary>
    /// Получает номер ячейки в диагональной системе координат
    /// </summary>
    public IntVector2 GetTileIndexAtPosition(Vector2 pos)
    {
        // координаты первой ячейки
        float fy = start.y - 0.5f * tileHeight;
        // y is measured from the bottom point of row 0; each band of height offset.y starts at the
        // bottom point of a row.
        float y = pos.y - fy;

        int oy = Mathf.FloorToInt(y / offset.y);
        float ly = y - oy * offset.y;

        float fx = start.x;
        // Odd rows start half a tile further left, so fx is the left edge of column 0 in row oy.
        if (oy % 2 != 0)
        {
            fx -= offset.x;
        }

        float x = pos.x - fx;
        int ox = Mathf.FloorToInt(x / tileWidth);
        float lx = x - ox * tileWidth;
        
        // Above the cap the point lies between the vertical sides of tile (ox, oy).
        if (ly > capHeight)
        {
            return ConvertToDiagonal(ox, oy);
        }

        // Below it, the tile's bottom edges form a V from the side corners down to the centre;
        // points under the V belong to the row beneath.
        if (lx < offset.x)
        {
            // Edge height at lx: with slope 0.4, lx 20 gives 12, so ly 10 falls to the row below.
            float leftY = (offset.x - lx) * projection;
            if (ly < leftY)
            {
                // The left half of an even-row tile covers column ox of the odd row below; for an
                // odd row it is column ox-1. Row -1 is answered with null by GetTileAtIndex.
                return ConvertToDiagonal(oy % 2 == 0 ? ox : ox - 1, oy - 1);
            }
            return ConvertToDiagonal(ox, oy);
        }
        else
        {
            float rightY = (lx - offset.x) * projection;
            if (ly < rightY)
            {
                // The right half covers column ox+1 of an odd row below, or column ox of an even
                // row below.
                return ConvertToDiagonal(oy % 2 == 0 ? ox + 1 : ox, oy - 1);
            }
            return ConvertToDiagonal(ox, oy);
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void ClearDebug()
    {
        for (int i = 0; i < tilesWidth; i++)
        {
            for (int j = 0; j < tilesHeight; j++)
            {
                FieldTile tile = tiles[i, j];
                if (tile == null)
                {
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Same layout as GenerateTiles, but tiles come from instantiatePrefab and configureTile gets
    /// the prototype's FieldTile, the new FieldTile, the row and the diagonal column. Neither the
    /// matrix nor each tile's field is set here.
    /// </summary>
    public void GenerateTilesForEditor(System.Func<Object, Object> instantiatePrefab, System.Action<Object, Object, int, int> configureTile)
    {
        float y = start.y;
        FieldTile editorTile = tilePrototype.GetComponent<FieldTile>();

        for (int i = 0; i < rows; i++)
        {
            int num = columns;
            float x = start.x;
            if (i % 2 == 0)
            {
                --num;
                x += offset.x;
            }

            for (int j = 0; j < num; j++)
            {
                GameObject tile = (GameObject)instantiatePrefab.Invoke(tilePrototype);
                FieldTile ft = tile.GetComponent<FieldTile>();
                configureTile.Invoke(editorTile, ft, i, j + i / 2);
                tile.name = "Tile(" + ft.tileY + ", " + ft.tileX + ")";
                tile.transform.position = new Vector3(x, y, start.z);
                tile.transform.parent = transform;

                x += tileWidth;
            }

            y += offset.y;
        }
    }
    
    /// <summary>
    /// Приводит координаты ячейки к диагональной системе координат
    /// </summary>
    private static IntVector2 ConvertToDiagonal(int x, int y)
    {
        // Division truncates toward zero; for rows 0 and up this undoes ConvertFromDiagonal.
        return new IntVector2(x + y / 2, y);
    }

    private static IntVector2 ConvertFromDiagonal(int x, int y)
    {
        // Taking one off a negative y makes the division floor: y -1 gives f -2 and shifts x by
        // -1.
        int f = y >= 0 ? y : y - 1;
        return new IntVector2(x - f / 2, y);
    }

    /// <summary>
    /// Draws in local space with its own offset and start, so Init is not needed: black for the
    /// grid's bounding box, blue for one tile's axes and vertical sides at the origin.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector2 offset = new Vector2(0.5f * tileWidth, 0.5f * (tileHeight + tileThickness));
        Vector2 start = new Vector2(-offset.x * (columns - 1), 0.5f * offset.y * (rows - 1));

        Rect rect = new Rect(start.x - offset.x, start.y + 0.5f * tileHeight, columns * tileWidth, (rows - 1) * offset.y + tileHeight);

        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.black;
        Gizmos.DrawLine(new Vector3(rect.x,              rect.y), new Vector3(rect.x + rect.width, rect.y));
        Gizmos.DrawLine(new Vector3(rect.x, rect.y - rect.height), new Vector3(rect.x + rect.width, rect.y - rect.height));
        Gizmos.DrawLine(new Vector3(rect.x,              rect.y), new Vector3(rect.x, rect.y - rect.height));
        Gizmos.DrawLine(new Vector3(rect.x + rect.width, rect.y), new Vector3(rect.x + rect.width, rect.y - rect.height));

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(new Vector3(-0.5f * tileWidth, 0), new Vector3( 0.5f * tileWidth, 0));
        Gizmos.DrawLine(new Vector3(0, -0.5f * tileHeight), new Vector3(0, 0.5f * tileHeight));
        Gizmos.DrawLine(new Vector3(-0.5f * tileWidth, -0.5f * tileThickness), new Vector3(-0.5f * tileWidth, 0.5f * tileThickness));
        Gizmos.DrawLine(new Vector3( 0.5f * tileWidth, -0.5f * tileThickness), new Vector3( 0.5f * tileWidth, 0.5f * tileThickness));
        Gizmos.color = Color.red;
    }
    
    /// <summary>
    /// Directions 0 and 3 are the vertical sides, as long as the thickness; the other four are
    /// slanted.
    /// </summary>
    public float GetBorderLength(int direction)
    {
        return direction == 0 || direction == 3 ? verticalLength : diagonalLength;
    }
    
    /// <summary>
    /// Edge d joins corner d to corner d+1, wrapping 5 to 0, so edge 0 is the right side and edge 3
    /// the left.
    /// </summary>
    public void GetBorderLine(int direction, out Vector2 a, out Vector2 b)
    {
        a = GetBorderDot(direction);
        b = GetBorderDot((direction + 1) % 6);
    }

    /// <summary>
    /// Tile-local corners, counterclockwise from the lower right; any direction outside 0..5
    /// throws.
    /// </summary>
    private Vector2 GetBorderDot(int direction)
    {
        switch (direction)
        {
            case 0: return new Vector2(0.5f * tileWidth, -0.5f * tileThickness);
            case 1: return new Vector2(0.5f * tileWidth,  0.5f * tileThickness);
            case 2: return new Vector2(0.0f,              0.5f * tileHeight);
            case 3: return new Vector2(-0.5f * tileWidth, 0.5f * tileThickness);
            case 4: return new Vector2(-0.5f * tileWidth, -0.5f * tileThickness);
            case 5: return new Vector2(0.0f,              -0.5f * tileHeight);
            default: throw new System.IndexOutOfRangeException();
        }
    }

    public void ClearAccents()
    {
        for (int i = 0; i < tilesWidth; i++)
        {
            for (int j = 0; j < tilesHeight; j++)
            {
                FieldTile tile = tiles[i, j];
                if (tile == null)
                {
                    continue;
                }

                tile.accent = FieldTileAccent.None;
                tile.border = FieldTileBorder.None;
            }
        }
    }

    /// <summary>
    /// Walks the matrix column by column, all rows of x 0 then x 1, yielding only cells that pass
    /// Unity's bool test; it reads the live matrix, not a copy.
    /// </summary>
    public struct Enumerator : IEnumerator<FieldTile>
    {
        private int _i;
        private int _j;
        private FieldTile _t;
        private Field _field;

        public Enumerator(Field field)
        {
            _field = field;

            _i = 0;
            _j = 0;
            _t = null;
        }

        public FieldTile Current { get { return _t; } }
        object System.Collections.IEnumerator.Current { get { return _t; } }

        public void Dispose() { }

        public bool MoveNext()
        {
            while (true)
            {
                if (_i >= _field.tilesWidth)
                {
                    return false;
                }

                if (_j >= _field.tilesHeight)
                {
                    _i++;
                    _j = 0;
                    continue;
                }

                _t = _field.tiles[_i, _j];
                _j++;

                if (_t)
                {
                    break;
                }
            }

            return true;
        }

        public void Reset()
        {
            _t = null;
            _i = 0;
            _j = 0;
        }
    }

    /// <summary>
    /// Returns the struct itself, so foreach over a Field does not box it; the interface versions
    /// do.
    /// </summary>
    public Enumerator GetEnumerator()
    {
        return new Enumerator(this);
    }
    
    IEnumerator<FieldTile> IEnumerable<FieldTile>.GetEnumerator()
    {
        return new Enumerator(this);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return new Enumerator(this);
    }
}
