/*
 * Holds a fixed-length vector of doubles and the arithmetic done on it. Callers index it from 1,
 * while the array p underneath is indexed from 0. The +, - and scalar * operators copy their
 * vector operand through the copy constructor and change only the copy. Add, NormalizeL1,
 * NormalizeL2 and Null change this instance in place. The norm, min, max, average and
 * interpolation methods read p without changing it.
 */
using System;

namespace RALROVO.EvaluationEngine.XMath
{
	public class XVector
	{
		/// <summary>
		/// Element count, fixed at construction. The loops and the indexer's bounds check use it as
		/// the vector's length.
		/// </summary>
		private long n;
		private double[] p;

		public long N
		{
			get{return n;}
		}

		public XVector(long n)
		{
			// The assignment expression stores n and sizes p from that same value in one step.
			p = new double[this.n = n];
		}
		public XVector (XVector x)
		{
			// Copies each element, so changes to the new vector do not reach x's array.
			p = new double[n = x.Getn()];
			for (int i = 0; i <= n-1; i++)
				  p[i] = x.p[i];
		}
		public XVector (double x1)
		{
			p = new double[n=1];
			p[0] = x1;
		}
		public XVector (double x1, double x2)
		{
			p = new double[n=2];
			p[0] = x1;
			p[1] = x2;
		}
		public XVector (double x1, double x2, double x3)
		{
			p = new double[n=3];
			p[0] = x1;
			p[1] = x2;
			p[2] = x3;
		}

		/// <summary>
		/// Indexes from 1: this[1] is p[0]. Any i below 1 or above n throws an Exception whose
		/// message carries both i and n.
		/// </summary>
		public double this[long i]
		{
			get 
			{
				if ( (i < 1) || (i > n) )
				{
					String Error_Massage;
					Error_Massage = "double this [ int i ] :get ( i < 1 ) || ( i > n ) , i ="+i.ToString()+", n ="+n.ToString();
					throw(new Exception(Error_Massage));
				}
				return p[i-1];
			}
			set
			{
				if ( (i < 1) || (i > n) )
				{
					String Error_Massage;
					Error_Massage = "double this [ int i ] :set ( i < 1 ) || ( i > n ) , i ="+i.ToString()+", n ="+n.ToString();
					throw(new Exception(Error_Massage));
				}
				p[i-1] = (double) value;
			}
		}

		public static XVector operator +(XVector l, XVector r)
		{				  
			if (l.n != r.n)
				throw new Exception("XVector operator + : l.n != r.n");	// --- if ( l.n != r.n ) ---
			// The result starts as a copy of l, so neither operand is changed.
			XVector x = new XVector (l);
			for (int i = 1; i<= x.n; i++)
				(x.p)[i-1] += r.p[i-1];
			return x;
		}

		public static XVector operator -(XVector l, XVector r)
		{				  
			if (l.n != r.n)
				throw new Exception("XVector operator - : l.n != r.n");	// --- if ( l.n != r.n ) ---
			XVector x = new XVector (l);
			for (int i = 1; i<= x.n; i++)
				(x.p)[i-1] -= r.p[i-1];
			return x;
		}

		/// <summary>
		/// Dot product: (1,2)*(3,4) gives 1*3 + 2*4 = 11.
		/// </summary>
		public static double operator *(XVector l, XVector r)
		{				  
			if (l.n != r.n)
				throw new Exception("XVector operator * : l.n != r.n");	// --- if ( l.n != r.n ) ---
			double loc = 0.0;
			for (int i = 1; i<= l.n; i++)
				loc += l.p[i-1] * r.p[i-1];
			return loc;
		}

		/// <summary>
		/// Scales a copy of the vector, so v*2 and 2*v give the same result.
		/// </summary>
		public static XVector operator *(XVector l, double r)
		{				  
			XVector x = new XVector (l);
			for (int i = 1; i<= x.n; i++)
				(x.p)[i-1] *= r;
			return x;
		}

		public static XVector operator *(double l, XVector r)
		{				  
			XVector x = new XVector (r);
			for (int i = 1; i<= x.n; i++)
				(x.p)[i-1] *=l;
			return x;
		}

		public double GetL1()
		{
			double loc = 0.0;
			for (int i=1; i <= n; i++)
				loc += Math.Abs(p[i-1]);
			return loc;
		}

		/// <summary>
		/// Returns the sum of squares with no square root: (3,4) gives 25. NormalizeL2 takes the
		/// root itself.
		/// </summary>
		public double GetL2()
		{
			double loc = 0.0;
			for (int i=1; i <= n; i++)
				loc += p[i-1]*p[i-1];
			return loc;
		}

		public double GetMaxNorm()
		{
			// Starts from p[0], so a vector of length 0 throws IndexOutOfRangeException here.
			// GetMin and GetMax do the same.
			double max=Math.Abs(p[0]);
			for (int j=1; j<=n-1; j++)
			{
				if (Math.Abs(p[j]) > max)
					max=Math.Abs(p[j]);
			}
			return max;
		}

		public double GetMin()
		{
			double min=p[0];
			for (int j=1; j<=n-1; j++)
			{
				if (p[j] < min)
					min=p[j];
			}
			return min;
		}

		public double GetMax()
		{
			double max=p[0];
			for (int j=1; j<=n-1; j++)
			{
				if (p[j] > max)
					max=p[j];
			}
			return max;
		}

		/// <summary>
		/// Averages the 1-based range from i to j, both ends included: p=(2,4,6) with i=2, j=3
		/// gives (4+6)/2 = 5.
		/// </summary>
		public double GetAverage(int i, int j)
		{
			if (j<i) 
				throw new Exception("GetAverage( int i, int j ): j < i");
			if (i<1)
				throw new Exception("GetAverage( int i, int j ): i < 1");
			if (j>n)
				throw new Exception("GetAverage( int i, int j ): j > n");
			double A= p[i-1];
			for (int k=i+1; k<=j; k++)
			{
				A = A + p[k-1];
			}
			return A/(j-i+1);
		}

		/// <summary>
		/// Adds in place through x's indexer. An x shorter than this throws once i passes x.n;
		/// elements of x beyond this.n are ignored.
		/// </summary>
		public void Add(XVector x)
		{
			for (long i = 1; i <= n; i++)
				p[i-1] = p[i-1] + x[i];
		}

		public long Getn()
		{
			return n;
		}
		/// <summary>
		/// Cross product of two 3-vectors through the 1-based indexer: (1,0,0) with (0,1,0) gives
		/// (0,0,1). Either vector with fewer than 3 elements throws.
		/// </summary>
		public XVector VectorMultiplication(XVector x)
		{
			return new XVector(this[2]*x[3]-this[3]*x[2],
				this[3]*x[1]-this[1]*x[3],
				this[1]*x[2]-this[2]*x[1]);
		}
		/// <summary>
		/// Rounds each element to des_mista decimals and joins them with ", " inside parentheses.
		/// The last element is read separately, so n=0 throws.
		/// </summary>
		public string ToString(int des_mista)
		{
			string s="(";
			for (int i=1; i<=n-1; i++)
				s+=Math.Round(p[i-1],des_mista) + ", ";
			s+=Math.Round(p[n-1],des_mista);
			return s+")";
		}

		/// <summary>
		/// Treats i as a fractional 1-based position. Values below 1 clamp to the first element and
		/// values above n clamp to the last. Whole numbers index directly. Any other value blends
		/// the two neighbours: p=(10,20) at i=1.25 gives 0.75*10 + 0.25*20 = 12.5.
		/// </summary>
		public double GetInterpolation(double i)
		{
			if ( i < 1 ) 
				return p[0];
			if (i > n)
				return p[n-1];
			if ( Math.Ceiling(i) == Math.Floor(i) )
				return p[((int) i)-1];
			return (Math.Ceiling(i)-i)*p[((int) Math.Floor(i))-1] +(i-Math.Floor(i))*p[((int) Math.Ceiling(i))-1];
		}

		/// <summary>
		/// Divides in place by the sum of absolute values and returns this, so calls can be
		/// chained. A zero norm throws.
		/// </summary>
		public XVector NormalizeL1()
		{
			double a=GetL1();
			if ( a != 0)
			{
				for (long i=0; i<=n-1; i++)
					p[i] = p[i]/a;
				return this;
			}
			else
				throw new Exception("XVector.NormalizeL1(): Vector has L1 norm = 0");
		}

		public XVector NormalizeL2()
		{
			// Takes the root of GetL2's sum of squares: (3,4) is divided by 5 to give (0.6,0.8).
			double a=Math.Sqrt(GetL2());
			if (a != 0)
			{
				for (long i=0; i<=n-1; i++)
					p[i] = p[i]/a;
				return this;
			}
			else
				throw new Exception("XVector.NormalizeL2(): Vector has L2 norm = 0");
		}
		//Sets all elements to 0
		public void Null()
		{
			for (int i=1; i<=n; i++)
				p[i-1] = 0;
		}
	}
}
