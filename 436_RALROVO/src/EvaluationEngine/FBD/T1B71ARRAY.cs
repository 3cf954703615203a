using System;

namespace RALROVO.EvaluationEngine.FBD
{
/// <summary>
/// Holds up to four (x, y) points in rows 1 to 4, with x in column 1 and y in column 2. Row and
/// column 0 are unused, so the array is 5 by 3.
/// </summary>
public class T1B71Array
{
	private int n; // number of items in the array
	private double[,] p;  // maximal length of array p is 5
	//three positions : n is the actual length of the T1B71Array,the 0 position serves just for implementation 
	// (easier Sort method) littleness



	public T1B71Array(){ Create(); }

	/// <summary>
	/// Copies all four rows regardless of the source's n, so it is used only after four points have
	/// been put.
	/// </summary>
	private T1B71Array( T1B71Array x ){
		Create();
		n = 4;

		double[,] tmpA = new double[5,3];
		for ( int i = 1; i<=4; i++ ) {
			for ( int j = 1; j<=2; j++ ) {
				tmpA[i,j] = x.Get(i,j);
			}
		}
		p = tmpA;
	}

	private void Create(){
		p = new double[5,3];
		n = 0;
	}

	private void Put( T1B71Array x, int row ){
		// Appends at row n+1 and then increases n.
		p[++n,1] = x.Get(row,1);
		p[n,2] = x.Get(row,2);
	}

	private int FindMinIndex(  int row_start, int row_stop ) 
	{
		if ( row_start > row_stop ) 
			throw new Exception("T1B71Array.FindMinIndex( int row_start, int row_stop, int col_ ) : row_start > row_stop!");
		if ( row_stop > n ) 
			throw new Exception("T1B71Array.FindMinIndex( int row_start, int row_stop, int col_ ) : row_stop > n!");

		double minTmp = p[row_start,1];
		int index = row_start;
		for ( int i = (row_start+1); i <= row_stop; i++ ) 
		{
			// The strict less-than keeps the earliest row among equal x values.
			if ( p[i,1] < minTmp ) 
				minTmp = p[index=i,1];
		}
		return index; // of item with MIN value
	}


	private void Swap( int row1, int row2 )
	{
		if ( row1 < 1	||	row2 < 1	||	row1 > n	||	row2 > n ) 
			throw new Exception("T1B71Array.Swap( int row1, int row2 ) : This should never happen!");
		if ( row1 != row2 )
		{
			// now row1!=row2  , thus both are living rows
			for( int k=1 ; k<=2 ; k++ )
			{
				// swap 2 values on each space (X,Y)
				double tmp = p[row1,k];
				p[row1,k] = p[row2,k]; 
				p[row2,k] = tmp;
			}
		}
	}


	private void Sort() {
		// sort by Selection sort by x coordinate (column 1)
		for ( int i = 1; i <= n; i++ ) 
		{
			int index = FindMinIndex( i, n );
			Swap( index, i );
		}
	}

	/// <summary>
	/// Keeps row 1 and every row whose x differs from the last kept x. This removes duplicates only
	/// because the rows are sorted first. Example: x = 1,1,2,2 keeps rows with x 1 and 2, so n
	/// becomes 2.
	/// </summary>
	private void DeleteDuplicityRowsInFirstColumn( ) {
		T1B71Array tmp = new T1B71Array(this);
		n = 1;
		double firstTmp = p[1,1];
		for ( int i = 2; i <= 4; i++ ) 
			if ( p[i,1] != firstTmp ) {
				Put( tmp, i );
				firstTmp = p[i,1];
			}
	}

	public void Put( double x1, 
		double x2, 
		double x3,
		double x4,
		double y1,
		double y2,
		double y3,
		double y4) {
			p[1,1] = x1;
			p[1,2] = y1;
			p[2,1] = x2;
			p[2,2] = y2;
			p[3,1] = x3;
			p[3,2] = y3;
			p[4,1] = x4;
			p[4,2] = y4;
			n=4;
	}


	public double Get( int row, int col ){
		return p[row,col];
	}

	public void SortANDDeleteDuplicitiesANDAddPointsIfNecessary(){
		Sort();
		// Sorting must come before de-duplication, which only compares neighbouring rows.
		DeleteDuplicityRowsInFirstColumn();

		// must add at least 4 array elements 1<=row<=4
		for ( int i = (n+1); i<=4; i++ ) {
			p[i,1] = p[n,1]+(i-n)*100.0;
			p[i,2] = p[n,2];
		}
	}

}

}
