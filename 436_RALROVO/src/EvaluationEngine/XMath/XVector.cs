/*
 * Holds a fixed-length vector of doubles with one-based indexing. It offers dot and cross
 * products, sums, extremes, averaging, rounding to text and linear interpolation between elements.
 * Most methods loop over the private array directly instead of going through the range-checked
 * indexer.
 */
using System;
using RALROVO.EvaluationEngine;

namespace RALROVO.EvaluationEngine.XMath{
public class XVector
{
  private long n;
  private double[] p;
  public long N{ get{ return n;} }//number of elements
  public XVector( long n ){ p = new double[this.n = n];}
  public XVector( XVector x ){ p = new double[n=x.Getn()];for(int j=0;j<=n-1;j++)p[j]=x.p[j];}
  public XVector( double x1 ){ p=new double[n=1]; p[0]=x1; }
  public XVector( double x1,double x2 ){ p=new double[n=2]; p[0]=x1; p[1]=x2; }
  public XVector( double x1,double x2,double x3 ){ p=new double[n=3]; p[0]=x1; p[1]=x2; p[2]=x3; }
  /// <summary>
  /// Index i runs from 1 to n and maps to p[i-1]; any index outside that range throws.
  /// </summary>
  public double this[ long i ]
  {
    get
    {
        if(i<1 || i>n){String s;s="double this [ int i ] :get ( i < 1 ) || ( i > n ) , i ="+i+", n ="+n; throw new Exception(s);}
        return p[i-1];
    }
    set
    {
        if(i<1 || i>n){String s;s="double this [ int i ] :set ( i < 1 ) || ( i > n ) , i ="+i+", n ="+n; throw new Exception(s);}
        p[i-1]=value;
    }
  }

  public static double operator *(XVector l,XVector r)
  {
    double x = 0.0;
    // Lengths must match; for (1,2,3) and (4,5,6) the result is 4+10+18 = 32.
    if(l.n != r.n) throw new Exception("XVector operator * : l.n != r.n");
    for( int i=1; i<=l.n; i++) x += l.p[i-1]*r.p[i-1];
    return x;
  }

  public double GetL1()
  {
    double x=0.0;
    for(int i=1; i<=n;i++) x += Math.Abs(p[i-1]);
    return x;
  }
  
  public double GetL2()
  {
    double x=0.0;
    // Sums the squares without taking a square root, so (3,4) gives 25.
    for(int i=1; i<=n; i++) x += p[i-1]*p[i-1];
    return x;
  }

  public double GetMaxNorm()
  {
    // Reads p[0] first, so an empty vector throws IndexOutOfRangeException; GetMin and GetMax do
    // the same.
    double x = Math.Abs(p[0]);
    for(int i=1; i<=n-1; i++) if( Math.Abs(p[i]) > x ) x = Math.Abs(p[i]);
    return x;
  }

  public double GetMin()
  {  
    double x=p[0];
    for(int i=1;i<=n-1;i++) if(p[i]<x)x=p[i];
    return x;
  }
  public double GetMax()
  {
    double x = p[0];
    for(int i=1; i<=n-1;i++) if(p[i]>x) x=p[i];
    return x;
    
  }

  public double GetAverage( int i, int j )
  {
    if(j<i)throw new Exception("GetAverage( int i, int j ): j < i");
    if(i<1)throw new Exception("GetAverage( int i, int j ): i < 1");
    if(j>n)throw new Exception("GetAverage( int i, int j ): j > n");
    // Bounds are one-based and inclusive; on (1,2,3,4), i=2 and j=4 give (2+3+4)/3 = 3.
    double x = p[i-1];
    for( int k=i+1;k<=j;k++) x += p[k-1];
    return x/(j-i+1);
  }

  public long Getn(){ return n;}

  public XVector VectorMultiplication( XVector x )
  {
    // Cross product through the indexer, so both vectors need at least three elements; (1,0,0)
    // with (0,1,0) gives (0,0,1).
    XVector z=new XVector( this[2]*x[3]-this[3]*x[2],
			   this[3]*x[1]-this[1]*x[3],
                           this[1]*x[2]-this[2]*x[1] );
    return z;
  }

  public string ToString( int des_mista )
  {
    string x = "(";
    for ( int i=1; i<=n-1; i++) x += Math.Round(p[i-1],des_mista)+", ";
    x += Math.Round( p[n-1],des_mista );
    return x+")";
  }

  public double GetInterpolation( double y )
     // to jest takie niemal linz
  {
    // Clamps below 1 and above n; otherwise blends the two neighbours, so y=2.25 on (10,20,30)
    // gives 0.75*20+0.25*30 = 22.5.
    if( y<1 ) return p[0];
    else if( y>n )return p[n-1];
    else if( Math.Ceiling(y)==Math.Floor(y) ) return p[(int)y-1];
	  else return (Math.Ceiling(y)-y)*p[(int)Math.Floor(y)-1]+(y-Math.Floor(y))*p[(int)Math.Ceiling(y)-1];
  }
  public void Null()
  {
      for(int i=1; i<=n; i++)
	  p[i-1]=0;
  }
}

}//end of namespace RALROVO.EvaluationEngine.XMath
