/*
 * Minimises a function with a Nelder–Mead style simplex search over vectors. The vertices are kept
 * sorted by function value, best first, with m_Values aligned to m_Vertices. Initialize must run
 * before PerformStep; Optimize calls it, then advances m_Iteration and calls PerformStep until the
 * iteration limit or until the relative spread stops changing. Each step records the best vertex,
 * its value and the spread at index m_Iteration. Finally the best vertex is written back into the
 * function's values.
 */
using System;

internal sealed class SimplexOptimizer
{
    public enum SimplexStepKind
    {
        None = 0,
        Reflection = 1,
        Expansion = 2,
        OutsideContraction = 3,
        InsideContraction = 4,
        Shrink = 5
    }

    // the function being minimised
    private VectorStateBase m_Function;

    // the kind of the last step performed
    private SimplexStepKind m_LastStep;

    // the vertices of the simplex and their function values, sorted best first
    private DoubleVector2[] m_Vertices;
    private double[] m_Values;

    // the maximum number of iterations and the number of iterations completed
    private int m_MaximumIterations;
    private int m_Iteration;

    // the best vertex, its value and the relative spread of the simplex after each iteration
    private DoubleVector2[] m_BestVertices;
    private double[] m_BestValues;
    private double[] m_Spreads;

    // the offset used for a coordinate that is zero when building the initial simplex
    private double m_ZeroPerturbation = 0.00025;

    // the relative offset used for a non-zero coordinate when building the initial simplex
    private double m_RelativePerturbation = 0.05;

    private double m_Reflection = 1.0;
    private double m_Expansion = 2.0;
    private double m_Contraction = 0.5;
    private double m_Shrink = 0.5;

    public SimplexOptimizer(VectorStateBase function, int maximumIterations)
    {
        m_Function = function;
        m_MaximumIterations = maximumIterations;
    }

    public SimplexStepKind GetLastStep()
    {
        return m_LastStep;
    }

    public void SetRelativePerturbation(double value)
    {
        m_RelativePerturbation = value;
    }

    public double GetRelativePerturbation()
    {
        return m_RelativePerturbation;
    }

    public void SetReflection(double value)
    {
        m_Reflection = value;
    }

    public double GetReflection()
    {
        return m_Reflection;
    }

    public void SetExpansion(double value)
    {
        m_Expansion = value;
    }

    public double GetExpansion()
    {
        return m_Expansion;
    }

    public void SetContraction(double value)
    {
        m_Contraction = value;
    }

    public double GetContraction()
    {
        return m_Contraction;
    }

    public void SetShrink(double value)
    {
        m_Shrink = value;
    }

    public double GetShrink()
    {
        return m_Shrink;
    }

    public void SetZeroPerturbation(double value)
    {
        m_ZeroPerturbation = value;
    }

    public double GetZeroPerturbation()
    {
        return m_ZeroPerturbation;
    }

    public DoubleVector2[] GetVertices()
    {
        return m_Vertices;
    }

    // Builds N + 1 points around the start point, each one moved along one dimension.
    private DoubleVector2[] CreateSimplex(DoubleVector2 start)
    {
        // For a start of (2, 0) with the default perturbations, the vertices are (2, 0), (2.1, 0)
        // and (2, 0.00025).
        int n = start.GetLength();
        var simplex = new DoubleVector2[n + 1];
        simplex[0] = new DoubleVector2(start);

        for (int i = 1; i <= n; i++)
        {
            simplex[i] = new DoubleVector2(start);
            if (start[i - 1] != 0d)
                simplex[i][i - 1] = (1d + m_RelativePerturbation) * start[i - 1];
            else
                simplex[i][i - 1] = m_ZeroPerturbation;
        }

        return simplex;
    }

    // Evaluates all vertices and sorts them by value, best first.
    private void SortVertices()
    {
        for (int i = 0; i < m_Vertices.Length; i++)
            m_Values[i] = Evaluate(m_Vertices[i]);

        // Array.Sort with keys and items reorders both arrays together, so a vertex stays paired
        // with its value; the order among equal values is not preserved.
        Array.Sort(m_Values, m_Vertices);
    }

    public void Optimize(DoubleVector2 start)
    {
        Optimize(CreateSimplex(start));
    }

    public void Optimize(DoubleVector2[] simplex, double reflection, double expansion, double contraction, double shrink)
    {
        m_Reflection = reflection;
        m_Expansion = expansion;
        m_Contraction = contraction;
        m_Shrink = shrink;
        Optimize(simplex);
    }

    public void Optimize(DoubleVector2[] simplex)
    {
        // Initialize resets m_Iteration to zero. Each loop pass increments it before PerformStep,
        // which writes its history at that index; the index reaches at most m_MaximumIterations,
        // the last slot of the history arrays.
        Initialize(simplex);

        for (int i = 0; i < m_MaximumIterations; i++)
        {
            m_Iteration++;
            PerformStep();

            // The loop stops when the spread is unchanged from the previous iteration.
            if (Math.Abs(m_Spreads[m_Iteration] - m_Spreads[m_Iteration - 1]) <= double.Epsilon)
                break;
        }

        // Only ValueCount entries are copied, taken from the best vertex of the final iteration.
        for (int j = 0; j < m_Function.ValueCount(); j++)
            m_Function.GetValues()[j] = m_BestVertices[m_Iteration][j];
    }

    public void Initialize(DoubleVector2 start)
    {
        Initialize(CreateSimplex(start));
    }

    public void Initialize(DoubleVector2[] simplex)
    {
        m_Vertices = new DoubleVector2[simplex.Length];
        simplex.CopyTo(m_Vertices, 0);
        m_Values = new double[m_Vertices.Length];
        SortVertices();

        m_LastStep = SimplexStepKind.None;
        m_Iteration = 0;

        m_BestVertices = new DoubleVector2[m_MaximumIterations + 1];
        // Slot 0 holds the caller's first vertex as given and its value, not the sorted best.
        m_BestVertices[0] = simplex[0];
        m_BestValues = new double[m_MaximumIterations + 1];
        m_BestValues[0] = Evaluate(m_BestVertices[0]);

        int last = m_Vertices.Length - 1;
        m_Spreads = new double[m_MaximumIterations + 1];
        // The relative spread is 2|worst − best| / (|worst| + |best|). Best 1 and worst 3 give
        // 2·2/4 = 1.0. The added epsilon turns two zero values into 0 instead of dividing by zero.
        m_Spreads[0] = 2d * Math.Abs(m_Values[last] - m_Values[0]) / (Math.Abs(m_Values[last]) + Math.Abs(m_Values[0]) + double.Epsilon);
    }

    public void PerformStep()
    {
        int last = m_Vertices.Length - 1;

        // centroid of all points except the worst one
        var centroid = new DoubleVector2(m_Vertices[0].GetLength(), 0d);
        for (int i = 0; i < last; i++)
            centroid += m_Vertices[i];
        centroid /= last;

        // With reflection 1 this is 2c − worst. For centroid (1, 1) and worst (3, 1) it gives (−1,
        // 1).
        DoubleVector2 reflected = (1d + m_Reflection) * centroid - m_Reflection * m_Vertices[last];
        double reflectedValue = Evaluate(reflected);

        // A reflected point better than the second worst is kept, and when it also beats the best
        // an expansion is tried.
        if (reflectedValue < m_Values[last - 1])
        {
            if (reflectedValue < m_Values[0])
            {
                // With reflection 1 and expansion 2 this is 3c − 2·worst, giving (−3, 1) in the
                // same example.
                DoubleVector2 expanded = (1d + m_Reflection * m_Expansion) * centroid - m_Reflection * m_Expansion * m_Vertices[last];
                double expandedValue = Evaluate(expanded);

                if (expandedValue < reflectedValue)
                {
                    m_Vertices[last] = expanded;
                    m_Values[last] = expandedValue;
                    m_LastStep = SimplexStepKind.Expansion;
                }
                else
                {
                    m_Vertices[last] = reflected;
                    m_Values[last] = reflectedValue;
                    m_LastStep = SimplexStepKind.Reflection;
                }
            }
            else
            {
                m_Vertices[last] = reflected;
                m_Values[last] = reflectedValue;
                m_LastStep = SimplexStepKind.Reflection;
            }
        }
        else if (m_Values[last - 1] <= reflectedValue && reflectedValue < m_Values[last])
        {
            // With contraction 0.5 and reflection 1 this is 1.5c − 0.5·worst, giving (0, 1) in the
            // example.
            DoubleVector2 contracted = (1d + m_Contraction * m_Reflection) * centroid - m_Contraction * m_Reflection * m_Vertices[last];
            double contractedValue = Evaluate(contracted);

            if (contractedValue < reflectedValue)
            {
                m_Vertices[last] = contracted;
                m_Values[last] = contractedValue;
                m_LastStep = SimplexStepKind.OutsideContraction;
            }
            else
            {
                for (int i = 1; i <= last; i++)
                {
                    // Shrink moves every vertex except the best halfway toward it when the factor
                    // is 0.5, the worst vertex at index last included.
                    m_Vertices[i] = m_Vertices[0] + m_Shrink * (m_Vertices[i] - m_Vertices[0]);
                    m_Values[i] = Evaluate(m_Vertices[i]);
                }
                m_LastStep = SimplexStepKind.Shrink;
            }
        }
        else
        {
            // A reflected point no better than the worst triggers an inside contraction between
            // the centroid and the worst: 0.5c + 0.5·worst gives (2, 1) in the example.
            DoubleVector2 contracted = (1d - m_Contraction) * centroid + m_Contraction * m_Vertices[last];
            double contractedValue = Evaluate(contracted);

            if (contractedValue < m_Values[last])
            {
                m_Vertices[last] = contracted;
                m_Values[last] = contractedValue;
                m_LastStep = SimplexStepKind.InsideContraction;
            }
            else
            {
                for (int i = 1; i <= last; i++)
                {
                    m_Vertices[i] = m_Vertices[0] + m_Shrink * (m_Vertices[i] - m_Vertices[0]);
                    m_Values[i] = Evaluate(m_Vertices[i]);
                }
                m_LastStep = SimplexStepKind.Shrink;
            }
        }

        // Sorting restores best-first order and evaluates every vertex again, so each step costs
        // one more evaluation per vertex.
        SortVertices();

        m_BestVertices[m_Iteration] = m_Vertices[0];
        m_BestValues[m_Iteration] = m_Values[0];
        m_Spreads[m_Iteration] = 2d * Math.Abs(m_Values[last] - m_Values[0]) / (Math.Abs(m_Values[last]) + Math.Abs(m_Values[0]) + double.Epsilon);
    }

    private double Evaluate(DoubleVector2 vertex)
    {
        // Passes the vertex's element storage to the function.
        return m_Function.Evaluate(vertex.elements);
    }
}
